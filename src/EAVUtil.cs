/*
 * Declares an empty internal class that has no fields or methods.
 */
namespace ValmeRio.ASPNET.Components
{
    class EAVUtil
    {
    }
}
