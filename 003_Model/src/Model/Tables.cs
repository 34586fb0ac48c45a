using System.Windows;

namespace WenKu.Model
{
    /// <summary>
    /// WenKu shares its name with the enum listing WenKu_Data fields.
    /// </summary>
    public enum Tables { 
        WenKu,
    };//the end of public enum Tables 
}//the end of namespace WenKu.Model
