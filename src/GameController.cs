using UnityEngine;
using TMPro;
using UnityEngine.SceneManagement;

/// <summary>
/// Tracks collected items, shows the win or death menu and reloads the scene on restart.
/// </summary>
public class GameController : MonoBehaviour
{
    public static GameController Singleton { get; private set; } // Singleton instance for easy access

    public PlayerMovement playerMovement;
    public AudioSource audioSource; // Audio source for playing sounds
    public AudioClip collectClip; // Sound effect for collecting items
    public AudioClip deathClip; // Sound effect for death
    public AudioClip winClip; // Sound effect for winning
    private int collectibles = 0; // Count of collected items
    /// <summary>
    /// Set to the number of collectibles in the scene; at zero, the first pickup already wins.
    /// </summary>
    public int collectiblesNbr; // Total number of collectible items in the game
    public TMP_Text menuText; // Text component for menu messages
    public TMP_Text collectibleText; // Text component for collectible counter
    public GameObject monster;

    public GameObject menuScreen;

    void Start()
    {
        collectibleText.text = collectibles.ToString() + "/" + collectiblesNbr.ToString(); // Update collectible text
    }

    private void Awake()
    {
        if (Singleton != null && Singleton != this)
        {
            // Only this component is removed from the duplicate, not its object.
            Destroy(this);
        }
        else
        {
            Singleton = this;
        }
    }

    public void Collect()
    {
        collectibles += 1; // Increment collectible count
        collectibleText.text = collectibles.ToString() + "/" + collectiblesNbr.ToString(); // Update collectible text
        // Winning stops movement, unlocks the cursor and removes the monster.
        if (collectibles >= collectiblesNbr) // Check if win condition is met
        {
            Cursor.lockState = CursorLockMode.None;
            collectibleText.text = "";
            menuText.text = "You won!!!";  // Display win message
            menuScreen.SetActive(true); // Activate the menu screen
            audioSource.PlayOneShot(winClip);
            playerMovement.enabled = false; // Disable player movement
            Destroy(monster);
        }
        else
        {
            audioSource.PlayOneShot(collectClip);
        }
    }

    public void Death()
    {
        Cursor.lockState = CursorLockMode.None;
        Destroy(monster);
        menuText.text = "You died."; // Display death message
        menuScreen.SetActive(true); // Activate the menu screen
        audioSource.PlayOneShot(deathClip);
        playerMovement.enabled = false; // Disable player movement
    }

    public void Restart()
    {
        // Reloading by name resets every counter and object in the scene.
        SceneManager.LoadScene(SceneManager.GetActiveScene().name); // Reload the scene to restart the game
    }
}
