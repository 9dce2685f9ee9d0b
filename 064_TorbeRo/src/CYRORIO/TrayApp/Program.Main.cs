namespace CYRORIO.TrayApp
{
    partial class Program
    {
        /// <summary>With a switch (/stopservice, /startservice, /sendlog: the elevated self-restart) runs it and exits
        /// with its code; else runs the tray.</summary>
        [STAThread]
        static int Main(string[] args)
        {
            Init();
            if (args.Length > 0)
            {
                return App.RunApplicationCode(args, BootLogger);
            }

            var app = new App();
            app.InitializeComponent();
            return app.Run();
        }
    }
}
