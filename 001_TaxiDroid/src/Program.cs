namespace Taxi.Droid
{
    // Hands control to the device stand-in, which starts the main launcher activity as Android does.
    public static class Program
    {
        public static int Main(string[] args) =>
            Phone.Launcher.Run(typeof(MainActivity).Assembly, System.Console.In, System.Console.Out, args.Length > 0 ? args[0] : null);
    }
}
