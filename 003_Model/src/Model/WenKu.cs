using System.Windows;

namespace WenKu.Model
{
    /// <summary>
    /// Members follow the WenKu_Data properties one to one, in the same order.
    /// </summary>
    public enum WenKu {
        WID,
        WName,
        WUploadPath,
        WSavePath,
    };//the end of public enum WenKu 
}//the end of namespace WenKu.Model
