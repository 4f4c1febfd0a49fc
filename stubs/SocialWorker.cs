// Stand-in for the SocialWorker share plug-in (SWorker). The phone's share sheet is printed as one
// line; the post succeeds when the image file exists. The result type is the plug-in's enum that
// the game's sources hold (SWorker.SocialWorkerResult), so it comes in as a type argument.
using System;
using System.IO;

namespace SWorker
{
    public static class SocialWorker
    {
        public static void PostTwitter<TResult>(string message, string imagePath, Action<TResult> onResult) where TResult : struct, Enum
        {
            var result = File.Exists(imagePath) ? "Success" : "Error";
            Console.WriteLine($"share on Twitter: \"{message.Replace("\n", "\\n")}\" with {Path.GetFileName(imagePath)}: {result}");
            onResult(Enum.Parse<TResult>(result));
        }
    }
}
