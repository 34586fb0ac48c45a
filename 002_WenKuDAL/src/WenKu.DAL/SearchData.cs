using System;

namespace WenKu.DAL
{
    /// <summary>
    /// how a column is compared with the value of a search condition
    /// </summary>
    public enum SearchType
    {
        Equal,
        NotEqual,
        In,
        Larger,
        LargerOrEqual,
        /// <summary>
        /// Like matches the value anywhere in the column: in the tests, "报告" finds both 报告一.doc and
        /// 报告二.doc.
        /// </summary>
        Like,
        NotIn,
        NotLike,
        Smaller,
        SmallerOrEqual,
        /// <summary>
        /// OR compares nothing: a condition of this type, with null name and value, sits between
        /// two others to join them with OR.
        /// </summary>
        OR,
    };//the end of public enum SearchType

    /// <summary>
    /// Class Name:  SearchData
    /// Functional description: one search condition, a column compared with a value,
    /// such as a ColumnName=24, it look like:
    /// new SearchData("ColumnName", "Value",SearchType.Equal)
    /// </summary>
    public class SearchData
    {
        private string m_FieldName;
        private string m_FieldValue;
        private SearchType m_SearchType;

        public SearchData(string _FieldName, string _FieldValue, SearchType _SearchType)
        {
            this.m_FieldName = _FieldName;
            this.m_FieldValue = _FieldValue;
            this.m_SearchType = _SearchType;
        }

        /// <summary>
        /// the column name
        /// </summary>
        public string FieldName
        {
            set { this.m_FieldName = value; }
            get { return m_FieldName; }
        }

        /// <summary>
        /// the value; for In and NotIn the values split by ",", such as "1,2,3", each quoted as a text
        /// </summary>
        public string FieldValue
        {
            set { this.m_FieldValue = value; }
            get { return m_FieldValue; }
        }

        /// <summary>
        /// how the column is compared with the value
        /// </summary>
        public SearchType SearchType
        {
            set { this.m_SearchType = value; }
            get { return m_SearchType; }
        }
    }//the end of public class SearchData
}
