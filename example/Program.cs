// The start, doing the engine's part. With "splash" it runs the splash scene until that loads the next
// scene; else it builds the game scene and runs commands from standard input, one a line.
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program {
    const string Usage = "commands: tap X Y | pad Left|Right|Up|Down | click pause|resume|replay|next|levels|more | hold A | wait S | state | quit";

    public static void Main (string[] args) {
        if (args.Length > 0 && args[0] == "splash") {
            SplashScene splash = GameScene.Splash (3);
            while (SceneManager.GetActiveScene ().name == null) Engine.Step (GameScene.FrameTime);
            Console.WriteLine ("slider " + splash.slider.value + ", scene " + SceneManager.GetActiveScene ().name);
            return;
        }
        GameScene scene = new GameScene ();
        string line;
        while ((line = Console.ReadLine ()) != null && line.Trim () != "quit") {
            if (!scene.Run (line)) Console.WriteLine (Usage);
        }
    }
}
