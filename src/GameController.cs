/*
 * Keeps the last awakened controller as a shared instance and shows the fail panel on Fail.
 */
using UnityEngine;

public class GameController : MonoBehaviour
{
    public GameObject player;
    public GameObject failPanel;
    private static GameController instance;

    void Awake()
    {
        instance = this;
    }

    public static GameController Instance()
    {
        return instance;
    }

    public void Fail()
    {
        failPanel.SetActive(true);
    }
}
