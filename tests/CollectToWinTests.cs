using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class CollectToWinTests
{
    static GameObject Box(string name, Vector3 position, Vector3 size, bool trigger = false)
    {
        var go = new GameObject(name);
        go.transform.position = position;
        var box = go.AddComponent<BoxCollider>();
        box.size = size;
        box.isTrigger = trigger;
        return go;
    }

    [Fact]
    public void CollectToWin()
    {
        Engine.Reset();
        Engine.AddScene("Test", () =>
        {
            Box("Floor", new Vector3(0, -0.5f, 0), new Vector3(20, 1, 20));
            GameObject player = Box("Player", new Vector3(0, 1, 0), new Vector3(1, 2, 1));
            player.tag = "Player";
            player.AddComponent<Rigidbody>();
            var movement = player.AddComponent<PlayerMovement>();
            movement.layerMask = 1;
            movement.orientation = new GameObject("Orientation").transform;
            movement.orientation.SetParent(player.transform);
            movement.playerCam = new GameObject("Camera");
            movement.playerCam.transform.SetParent(player.transform);

            var controller = new GameObject("GameController").AddComponent<GameController>();
            controller.playerMovement = movement;
            controller.audioSource = controller.gameObject.AddComponent<AudioSource>();
            controller.collectClip = new AudioClip("collect", 1);
            controller.winClip = new AudioClip("win", 1);
            controller.collectiblesNbr = 2;
            controller.collectibleText = new GameObject("Counter").AddComponent<TMP_Text>();
            controller.menuScreen = new GameObject("Menu");
            controller.menuText = controller.menuScreen.AddComponent<TMP_Text>();
            controller.menuScreen.SetActive(false);

            Box("Collectible 1", new Vector3(0, 1, 3), Vector3.one, true).AddComponent<Collectible>();
            Box("Collectible 2", new Vector3(0, 1, 6), Vector3.one, true).AddComponent<Collectible>();
        });
        SceneManager.LoadScene("Test");

        Input.SetKeys(new[] { KeyCode.W });
        GameController game = Object.FindFirstObjectByType<GameController>();
        for (int frame = 0; frame < 600 && game.collectibleText.text != "1/2"; frame++) Engine.Frame(1 / 60f);
        Assert.Equal("1/2", game.collectibleText.text);
        Assert.False(game.menuScreen.activeSelf);

        for (int frame = 0; frame < 600 && !game.menuScreen.activeSelf; frame++) Engine.Frame(1 / 60f);
        Assert.Equal("You won!!!", game.menuText.text);
        Assert.True(game.menuScreen.activeSelf);
        Assert.False(game.playerMovement.enabled);
        Assert.Null(Object.FindFirstObjectByType<Collectible>());
        Input.SetKeys(new KeyCode[0]);
    }
}
