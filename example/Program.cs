/*
 * Runs the example race from the console. It builds one scene with a player rider, an AI rider
 * chasing the player and one obstacle in the AI's way, then reads standard input line by line.
 * Tokens on a line press or release keys, set the tilt, call the player's buttons, or run the
 * engine for some seconds. After each line it prints both riders and reports a failed race once
 * the controller's fail panel shows. The tests read the static fields after calling BuildScene.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

// Does Unity's part: builds the scene, runs its frames and passes the player's input on.
public class Program
{
    public static GameController controller;
    public static MotoAI player;
    public static MotoAI ai;
    public static Obstacle obstacle;

    public static void BuildScene()
    {
        // Clears the previous scene, input and clock, so every build starts at time 0 with no
        // leftover objects.
        Engine.Reset();
        controller = new GameObject("GameController").AddComponent<GameController>();
        controller.failPanel = new GameObject("failPanel");
        controller.failPanel.SetActive(false);
        player = Rider("player", new Vector3(0, 0, 0), false);
        player.slavaCharacter = new GameObject("character");
        player.slavaCharacter.AddComponent<Animator>();
        controller.player = player.gameObject;
        ai = Rider("ai", new Vector3(3, 0, -10), true);
        ai.SetTarget(player.transform);
        obstacle = new GameObject("obstacle").AddComponent<Obstacle>();
        obstacle.transform.position = new Vector3(3, 0, 20);
        ai.AddObstacle(obstacle);
    }

    public static MotoAI Rider(string name, Vector3 position, bool isAI)
    {
        GameObject go = new GameObject(name);
        go.transform.position = position;
        go.AddComponent<Rigidbody>();
        go.AddComponent<Animator>().layerCount = 2;
        // AddComponent runs the rider's Awake at once, so the fields set after this line, and
        // slavaCharacter set by BuildScene, are first seen by its Start on the first frame.
        MotoAI rider = go.AddComponent<MotoAI>();
        rider.AI = isAI;
        rider.bike = go.transform;
        Child("camera", go).AddComponent<Camera>();
        rider.leftWeapon = Child("leftWeapon", go);
        rider.rightWeapon = Child("rightWeapon", go);
        return rider;
    }

    public static GameObject Child(string name, GameObject parent)
    {
        GameObject child = new GameObject(name);
        child.transform.parent = parent.transform;
        return child;
    }

    public static void Main()
    {
        // Makes float parsing and the F2 output use a dot as the decimal separator on any machine.
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
        BuildScene();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            bool ran = false;
            foreach (string token in line.Split(' ', StringSplitOptions.RemoveEmptyEntries))
            {
                KeyCode key;
                float value;
                // '+D' presses and '-D' releases a key; the letter check keeps a token such as
                // '+2' from parsing as a numeric KeyCode.
                if (token.Length > 1 && "+-".Contains(token[0]) && char.IsLetter(token[1]) && Enum.TryParse(token.Substring(1), out key))
                {
                    if (token[0] == '+')
                        Input.Press(key);
                    else
                        Input.Release(key);
                }
                else if (token.StartsWith("tilt=") && float.TryParse(token.Substring(5), out value))
                {
                    Input.acceleration.x = value;
                    player.useAccelerometr = true;
                }
                else if (token == "AttackLeft")
                    player.AttackLeft();
                else if (token == "AttackRight")
                    player.AttackRight();
                else if (token == "Shot")
                    player.Shot();
                else if (float.TryParse(token, out value))
                {
                    // A number runs that many seconds; 0.5 gives 25 frames of 0.02 s.
                    Engine.Run(value);
                    ran = true;
                }
                else
                    Console.WriteLine("unknown token: " + token);
            }
            // Input set on this line is read during the frames just run, because each frame clears
            // pressed and released keys; a line without a number runs one frame.
            if (!ran)
                Engine.Run(Time.deltaTime);
            Show(player);
            Show(ai);
            if (controller.failPanel.activeSelf)
                Console.WriteLine("race failed");
        }
    }

    static void Show(MotoAI rider)
    {
        if (rider == null)
        {
            Console.WriteLine(rider.name + " gone");
            return;
        }
        List<string> triggers = new List<string>();
        foreach (Animator animator in new Animator[] { rider.GetComponent<Animator>(), rider._animatorSC })
        {
            if (animator != null)
            {
                triggers.AddRange(animator.triggers);
                // Clearing the list makes each print show only the triggers fired since the
                // previous line.
                animator.triggers.Clear();
            }
        }
        string weapons = (rider.leftWeapon.activeSelf ? " left" : "") + (rider.rightWeapon.activeSelf ? " right" : "");
        Console.WriteLine(string.Format("{0} x={1:F2} z={2:F2} speed={3:F2} nitro={4:F2} weapons:{5} triggers: {6}",
            rider.name, rider.transform.position.x, rider.transform.position.z, rider.currentSpeed, rider.nitroStock,
            weapons, string.Join(", ", triggers)));
    }
}
