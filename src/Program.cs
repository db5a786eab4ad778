namespace Plasmodium
{
#if WINDOWS || XBOX
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            using (Plasmodium game = new Plasmodium())
            {
                game.Run();
            }
        }
    }
#endif
}
