/*
 * Stand-in for SettingWallpaper.Wallpaper (an outside library that sets the Windows desktop
 * wallpaper through SystemParametersInfo). Here it records the wallpaper as Windows keeps it, in
 * the registry values of HKEY_CURRENT_USER\Control Panel\Desktop (Mono's registry).
 */
using Microsoft.Win32;

namespace SettingWallpaper
{
    public class Wallpaper
    {
        public enum Style { Tiled, Centered, Stretched }

        public void SetWallpaper(string path, Style style)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Control Panel\Desktop"))
            {
                key.SetValue("WallpaperStyle", style == Style.Stretched ? "2" : "1");
                key.SetValue("TileWallpaper", style == Style.Tiled ? "1" : "0");
                key.SetValue("Wallpaper", path);
            }
        }
    }
}
