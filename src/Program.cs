namespace Pinball360
{
#if WINDOWS || XBOX
    static class Program
    {
        static void Main(string[] args)
        {
            ExceptionGame.Run<PinballGame>();
        }
    }
#endif
}
