using CommunityToolkit.Maui;

namespace ENST
{
    public static class MauiProgram
    {
        public static MauiApp CreateMauiApp()
        {
            // The input checks count bytes in Shift-JIS, which .NET serves through the code pages provider.
            System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
            var builder = MauiApp.CreateBuilder();
            builder.UseMauiApp<App>().UseMauiCommunityToolkit();
            return builder.Build();
        }
    }
}
