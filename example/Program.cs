using System;

// Each line typed is the player's act: at the menu any line starts the game; in a story an
// empty line taps the screen and a number picks that choice; "q" quits.
var scene = GameScene.Build();
var act = (string) null;
do {
	Console.Write(scene.Play(act));
	Console.Write("> ");
} while ((act = Console.ReadLine()) != null && act != "q");
