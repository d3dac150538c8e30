// Does Unity's part: loads the scene, runs frames of 0.02 s and hands over what people and the physics do,
// one line of standard input each, then prints what a player sees. Sounds print as they are heard.
using UnityEngine;
using XInputDotNetPure;

// The Scene constructor resets the engine's objects and the pad states, so it must come before any
// frame.
Scene scene = new Scene();
bool running = true;
// A quit, such as from escape, clears running; the loop then stops before reading the next line
// and skips the last Show.
Application.quitting += () => running = false;
// One frame first lets every component's Start run, so the first Show prints the title state.
Engine.Frame(Scene.FrameTime);
Show();
string line;
while (running && (line = Console.ReadLine()) != null)
{
    string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    // Every word after the first is parsed as a float; a word that is not a number makes
    // float.Parse throw.
    float[] numbers = words.Skip(1).Select(float.Parse).ToArray();
    switch (words.FirstOrDefault())
    {
        // Input numbers pads 1 to 4, so "connect 2" sets pads[1].
        case "connect": GamePad.pads[(int)numbers[0] - 1].IsConnected = true; break;
        case "disconnect": GamePad.pads[(int)numbers[0] - 1].IsConnected = false; break;
        case "start": scene.Press((int)numbers[0], "Start"); break;
        case "back": scene.Press((int)numbers[0], "Back"); break;
        case "escape": Input.Press("escape"); break;
        case "wait": scene.Wait(numbers[0]); break;
        // Player and goal are both 1-based on input: "enter 1 1" sends slot 0 into goal 0, the RED
        // goal.
        case "enter": scene.Enter((int)numbers[0] - 1, (int)numbers[1] - 1); break;
        case "disc": scene.PutDisc(new Vector3(numbers[0], numbers[1], numbers[2]), new Vector3(numbers[3], numbers[4], numbers[5])); break;
        case "hit": scene.disc.gameObject.SendMessage("OnCollisionEnter"); break;
        // continue skips the frame and Show, so an unknown line changes nothing.
        default: Console.WriteLine("lines: connect N | disconnect N | start N | back N | escape | wait S | enter P G | disc x y z vx vy vz | hit"); continue;
    }
    // This frame comes after the command's own frames; for escape, it is the frame in which the
    // pressed key is seen.
    Engine.Frame(Scene.FrameTime);
    if (running) Show();
}

void Show()
{
    GameManager game = scene.game;
    // A text's scale and alpha are printed only when they are below 1.
    IEnumerable<string> texts = scene.Texts.Where(t => t.gameObject.activeSelf).Select(t => $"\"{t.text}\""
        + (t.rectTransform.localScale.x < 1 ? $" x{t.rectTransform.localScale.x:0.##}" : "") + (t.color.a < 1 ? $" alpha {t.color.a:0.##}" : ""));
    IEnumerable<string> players = Enumerable.Range(0, 4).Where(i => scene.players[i].gameObject.activeSelf).Select(i => $"{i + 1} {scene.players[i].teamName}"
        + (scene.players[i].AIControlled ? " AI" : "") + $" speed {scene.players[i].moveSpeed} label {scene.labels[i].transform.position}");
    AudioSource flight = scene.disc.BGSSource;
    string disc = scene.disc.gameObject.activeSelf ? scene.disc.transform.position + (flight.isPlaying ? $" flight pitch {flight.pitch:0.##} volume {flight.volume:0.##}" : "") : "hidden";
    // One group of particle speeds per goal, separated by " / ".
    IEnumerable<string> confetti = scene.goals.Select(g => string.Join(" ", Scene.Particles(g.confetti).Select(p => p.velocity.magnitude.ToString("0.##"))));
    Console.WriteLine($"[{game.roundState}] texts: {string.Join(", ", texts)}; notice \"{game.AIFillNotice.text}\" | players: {string.Join(", ", players)}"
        + $" | camera {game.transform.position} | disc {disc} | confetti {string.Join(" / ", confetti)}");
}
