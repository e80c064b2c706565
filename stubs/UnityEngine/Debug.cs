// Stand-in for the Unity engine: Debug writes the game's log lines to standard output.
namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message)
        {
            System.Console.WriteLine(message);
        }
    }
}
