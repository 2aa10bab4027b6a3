/*
 * Builds one animation frame from a whitespace-separated text line. The second-to-last token names
 * the next stage. The last token is an integer duration count. Every token before those is a limb
 * value, read in groups of nine.
 */
using System;
using System.Linq;
using UnityEngine;

public class Animation
{
    public float Duration { get; }
    public string Next { get; }
    public float[][] Limbs { get; }

    public Animation(string parse)
    {
        // A null separator array splits on any whitespace, and empty entries are dropped, so runs
        // of spaces or line breaks are harmless.
        var target = parse.Split((char[])null, StringSplitOptions.RemoveEmptyEntries).ToList(); // Splits the string and converts it to a list.

        // Removing this token first leaves the duration token as the last item for the next step.
        Next = target[target.Count - 2]; // Stores the next stage's name.
        target.RemoveAt(target.Count - 2);

        // The count is parsed as an int and scaled by 0.2, so "Idle 5" at the end gives Next
        // "Idle" and Duration 1.0.
        Duration = int.Parse(target[target.Count - 1]) * PlayerControls.FrameTime; // Stores the animation's duration. This lets the script know how long to wait before continuing the stage.
        target.RemoveAt(target.Count - 1); // Removes the last item to preserve only the limb data.

        var limbParse = target.Select(inputted => float.Parse(inputted)).ToArray(); // Parses all the limb's values.

        // Integer division means any values left after the last full group of nine are ignored; 20
        // values give two limbs.
        Limbs = new float[limbParse.Length / 9][]; // Divides the parsed array by 9 to get how many limbs there are, this defines the size of the limb array.

        for (int i = 0; i < limbParse.Length / 9; i++) // For every limb.
        {
            Limbs[i] = new float[9] { limbParse[i * 9], limbParse[i * 9 + 1], limbParse[i * 9 + 2],
                                      limbParse[i * 9 + 3], limbParse[i * 9 + 4], limbParse[i * 9 + 5],
                                      limbParse[i * 9 + 6], limbParse[i * 9 + 7], limbParse[i * 9 + 8] }; // Stores all the limb's information in an array.
        }
    }
}
