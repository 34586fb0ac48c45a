using System.Windows;

namespace WenKu.Model
{
    public class WenKu_Data
    {
        private int m_WID;
        private string m_WName;
        private string m_WUploadPath;
        private string m_WSavePath;
        /// <summary>
        /// Static and not readonly, so any change applies to every caller; WID_Length is 4, each
        /// string 16.
        /// </summary>
        public static int WID_Length = 4;
        public static int WName_Length = 16;
        public static int WUploadPath_Length = 16;
        public static int WSavePath_Length = 16;

        /// <summary>
        /// Leaves WID at 0 and the three strings null until set.
        /// </summary>
        public WenKu_Data(){
        }  //the end of public WenKu_Data() {}

        /// <summary>
        /// Values are stored as given; null or overlong strings are not rejected here.
        /// </summary>
        public WenKu_Data(int _WID, string _WName, string _WUploadPath, string _WSavePath){
            this.m_WID = _WID;
            this.m_WName = _WName;
            this.m_WUploadPath = _WUploadPath;
            this.m_WSavePath = _WSavePath;
        }  //the end of public WenKu_Data(int _WID, string _WName, string _WUploadPath, string _WSavePath){}

        public int WID{
            set { this.m_WID = value; }
            get { return m_WID; }
        }//the end of public int WID

        public string WName{
            set { this.m_WName = value; }
            get { return m_WName; }
        }//the end of public string WName

        public string WUploadPath{
            set { this.m_WUploadPath = value; }
            get { return m_WUploadPath; }
        }//the end of public string WUploadPath

        public string WSavePath{
            set { this.m_WSavePath = value; }
            get { return m_WSavePath; }
        }//the end of public string WSavePath
    }//the end of public class WenKu_Data 
}//the end of namespace WenKu.Model
