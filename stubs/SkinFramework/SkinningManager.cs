// Замена библиотеки оформления SkinFramework, которую не раздаёт ни один реестр пакетов.
// frmMain объявляет поле SkinningManager и нигде его не использует, поэтому класс пустой.
namespace SkinFramework
{
    public class SkinningManager
    {
    }
}
