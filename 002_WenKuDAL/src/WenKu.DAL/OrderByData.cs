using System;

namespace WenKu.DAL
{
    /// <summary>
    /// the direction of an order, its name goes into the "order by" text
    /// </summary>
    public enum OrderByType
    {
        ASC,
        DESC,
    };//the end of public enum OrderByType

    /// <summary>
    /// Class Name:  OrderByData
    /// Functional description: one column of the order, such as ColumnName , it look like:
    /// new OrderByData("ColumnName",OrderByType.ASC);
    /// </summary>
    public class OrderByData
    {
        private string m_OrderFieldName;
        private OrderByType m_OrderByType;

        public OrderByData(string _OrderFieldName, OrderByType _OrderByType)
        {
            this.m_OrderFieldName = _OrderFieldName;
            this.m_OrderByType = _OrderByType;
        }

        /// <summary>
        /// the column name
        /// </summary>
        public string OrderFieldName
        {
            set { this.m_OrderFieldName = value; }
            get { return m_OrderFieldName; }
        }

        /// <summary>
        /// the direction, ASC or DESC
        /// </summary>
        public OrderByType OrderByType
        {
            set { this.m_OrderByType = value; }
            get { return m_OrderByType; }
        }
    }//the end of public class OrderByData
}
