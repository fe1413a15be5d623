// The example host: points the game at the MyAnimeList address given as the first argument, then
// reads a player's commands, one a line, running the frames after each and printing the screen.
using System;

MyAnimeListAPISettings.API_URL = args[0];
var scene = new Scene();
scene.RunFrames();
Console.Write(scene.Screen());
string line;
while ((line = Console.ReadLine()?.Trim()) != null && line != "quit")
{
    var words = line.Split(' ', 2);
    var argument = words.Length > 1 ? words[1] : "";
    Console.WriteLine(words[0] switch
    {
        "press" => scene.Press(argument),
        "hover" or "leave" or "click" => scene.Point(words[0], int.TryParse(argument, out var number) ? number : 0),
        _ => "Commands: press <button text>, hover N, leave N, click N, quit",
    });
    scene.RunFrames();
    Console.Write(scene.Screen());
}
