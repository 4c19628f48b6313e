/*
 * Records one parameter after a write: its name, the value written, the value read back and a
 * unit, all plain settable properties.
 */
using Applications.Core;

namespace EltaNia.Models.Feature
{
    public class PostWriteResult
    {
        #region Private Member Variables
        private string m_Name;
        /// <summary>
        /// Write and read values are untyped objects, and nothing here compares them.
        /// </summary>
        private object m_WriteValue;
        private object m_ReadValue;
        private object m_Unit;
        #endregion Private Member Variables

        #region Public Members
        public string Name { get { return m_Name; } set { m_Name = value; } }
        public object WriteValue { get { return m_WriteValue; } set { m_WriteValue = value; } }
        public object ReadValue { get { return m_ReadValue; } set { m_ReadValue = value; } }
        public object Unit { get { return m_Unit; } set { m_Unit = value; } }
        #endregion Public Members
    }
}
