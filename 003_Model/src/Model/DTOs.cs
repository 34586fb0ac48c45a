using System.Windows;

namespace WenKu.Model
{
    /// <summary>
    /// WenKu_Data matches the name of the class in this namespace.
    /// </summary>
    public enum DTOs { 
        WenKu_Data,
    };//the end of public enum DTOs 
}//the end of namespace WenKu.Model
