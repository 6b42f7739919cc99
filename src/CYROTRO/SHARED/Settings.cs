/*
 * Holds one public static, writable block width, 32 by default, readable and changeable from any
 * code.
 */
namespace CYROTRO.SHARED
{
    public static class Settings
    {
        public static double BlockWidth = 32;

    }
}
