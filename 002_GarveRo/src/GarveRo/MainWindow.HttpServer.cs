namespace GarveRo
{
    public partial class MainWindow
    {
        // HTTP port of the MTA server that MTA_SDK calls
        public static int HTTP_SERVER_PORT = 22005;
    }
}
