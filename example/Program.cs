// The start: builds the level, then runs the frame loop on typed mouse commands, one a line.
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public static class Program
{
    /// <summary>
    /// Set by Start, which must run before Execute or Report.
    /// </summary>
    public static PlayerControllerScript Player { get; private set; }

    public static void Main()
    {
        foreach (var line in Start()) System.Console.WriteLine(line);
        string command;
        // Runs until standard input ends.
        while ((command = System.Console.ReadLine()) != null)
        {
            System.Console.WriteLine("> " + command);
            foreach (var line in Execute(command)) System.Console.WriteLine(line);
        }
    }

    // A fresh level, run for a second so that the player stands on platform 0.
    public static List<string> Start()
    {
        Player = Level.Build();
        // Sixty frames of 1/60 s.
        Engine.Run(1f);
        return Report();
    }

    // down X Y, up, wait SECONDS, tilt DEGREES; then the log lines and a state line.
    public static List<string> Execute(string command)
    {
        var words = command.Split(' ', System.StringSplitOptions.RemoveEmptyEntries);
        var numbers = new float[words.Length];
        // Each word after the first must parse as an invariant-culture float; the first that fails
        // ends the command before any frame runs.
        for (int i = 1; i < words.Length; i++)
            if (!float.TryParse(words[i], NumberStyles.Float, CultureInfo.InvariantCulture, out numbers[i])) return new List<string> { "bad number: " + words[i] };
        // The key is the command with its argument count, so "down 540 900" gives "down 2", while
        // "down 5" or an empty line falls to the default.
        switch (words.Length > 0 ? words[0] + " " + (words.Length - 1) : "")
        {
            case "down 2":
                // GetMouseButtonDown is true only during this one frame, and not at all if the
                // button was already held, since Step copies mouseHeld into heldLastFrame at its
                // end.
                Input.mousePosition = new Vector3(numbers[1], numbers[2], 0);
                Input.mouseHeld = true;
                Engine.Step();
                break;
            case "up 0":
                Input.mouseHeld = false;
                Engine.Step();
                break;
            case "wait 1":
                // Seconds round to whole frames: 0.5 runs 30 and 0.001 runs none but still
                // reports.
                Engine.Run(numbers[1]);
                break;
            case "tilt 1":
                // Only the transform turns; in this host the Landing box keeps its place and stays
                // axis-aligned.
                GameObject.Find("Level/JumpPlaces").transform.Find(Player._currentJumpPlace.ToString()).eulerAngles = new Vector3(0, 0, numbers[1]);
                Engine.Step();
                break;
            default:
                return new List<string> { "unknown command: " + command + " (down X Y, up, wait SECONDS, tilt DEGREES)" };
        }
        return Report();
    }

    /// <summary>
    /// Prints a colour through Vector3's two-decimal format, so green shows as (0.00, 1.00, 0.00).
    /// </summary>
    static Vector3 Colour(Color c) => new Vector3(c.r, c.g, c.b);

    static List<string> Report()
    {
        // Copies, then clears, the log, so each report holds only what happened since the previous
        // one.
        var lines = new List<string>(Engine.log);
        Engine.log.Clear();
        var game = GameManager.instance;
        var arrow = Player._throwingPointsTransform;
        lines.Add(string.Format(CultureInfo.InvariantCulture,
            "[platform {0} | flying {1} | dead {2} | coins {3} | level complete {4} | recording {5} | GIF button {6} | camera fov {7} | player {8} | hips {9:0} | arrow {10}]",
            Player._currentJumpPlace, Player._isFlying, Player._isDead, game._earnedCoins, game._isLevelCompleted, game._isRecording,
            game._gifButton.activeSelf ? "shown" : "hidden", Camera.main.fieldOfView, Player.transform.position,
            Player._hips.transform.localEulerAngles.z,
            arrow.gameObject.activeSelf ? $"{arrow.localEulerAngles.x:0} {Colour(arrow.GetChild(0).GetComponent<SpriteRenderer>().color)}" : "hidden"));
        return lines;
    }
}
