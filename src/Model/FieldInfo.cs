/*
 * Describes one order or route field: its API name, display name, value type and category flags,
 * plus an Id and an optional description that the code building the field list assigns. Values
 * come either from fixed arguments or from one element of the field-metadata response.
 */
using Talrotro.EMSX.ControlPanel.Common;
using Bloomberglp.Blpapi;

namespace Talrotro.EMSX.ControlPanel.Model
{
    public class FieldInfo
    {
        ////pass in the individual element from GetFieldMetaData
        public FieldInfo(
            string name,
            string displayName,
            EmsxFieldType fieldType,
            Category category)
        {
            Name = name;
            DisplayName = displayName;
            EmsxFieldType = fieldType;
            Category = category;
        }

        ////io element from response
        public FieldInfo(Element fieldElement)
        {
            Name = fieldElement.GetElementAsString("EMSX_FIELD_NAME");
            DisplayName = fieldElement.GetElementAsString("EMSX_DISP_NAME");
            // The integer level is cast straight to Category with no range check, so any bit
            // pattern the server sends becomes a category value.
            Category = (Category)fieldElement.GetElementAsInt32("EMSX_LEVEL");
            // Enum.Parse matches the type text case-sensitively against the EmsxFieldType names
            // and throws on unknown text, so one bad element makes the whole constructor fail.
            EmsxFieldType = (EmsxFieldType)System.Enum.Parse(typeof(EmsxFieldType), fieldElement.GetElementAsString("EMSX_TYPE"));
        }

        #region Properties

        public string Name
        {
            get;
            private set;
        }

        public string DisplayName
        {
            get;
            private set;
        }

        public string Description
        {
            get;
            set;
        }

        public EmsxFieldType EmsxFieldType
        {
            get;
            private set;
        }

        public Category Category
        {
            get;
            private set;
        }

        /// <summary>
        /// Set after construction to the field's position in the owning list at the moment it is
        /// added.
        /// </summary>
        public int Id
        {
            get;
            set;
        }
        #endregion
    }
}
