// Stand-in for the SkinFramework skinning library, which no package registry serves.
// frmMain declares a field of SkinningManager and never uses it, so the class is empty.
namespace SkinFramework
{
    public class SkinningManager
    {
    }
}
