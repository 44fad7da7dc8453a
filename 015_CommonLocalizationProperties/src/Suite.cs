// The suite's resource tables that the settings files name (aliases LG and GL in 060); none of
// their keys is read anywhere, so they hold none.
namespace Localization.Suite
{
    public static class Config
    {
    }

    public static class Global
    {
    }
}
