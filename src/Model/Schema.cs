/*
 * Holds an ordered list of field metadata resolved through MetaDataManager.theMDM, plus two maps
 * from each field's internal name and display name to its index in that list. The constructors and
 * AppendFieldName append to the list and both maps together. The lookup methods read the maps and
 * return -1 or null for an absent key. The string constructor parses a saved comma-separated list
 * and records in HadInvalid whether any entry failed to resolve.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Talrotro.EMSX.ControlPanel.Model
{
    public class Schema
    {
        readonly List<FieldInfo> m_fields = new List<FieldInfo>();
        /// <summary>
        /// Both maps hold indexes into m_fields, and an entry is written right after its field is
        /// appended.
        /// </summary>
        readonly Dictionary<string, int> m_fieldPosByName = new Dictionary<string, int>();
        readonly Dictionary<string, int> m_fieldPosByDisplayName = new Dictionary<string, int>();

        /// <summary>
        /// Takes display names only. Unknown names are skipped without setting HadInvalid, and i
        /// advances only for added fields, so positions stay contiguous.
        /// </summary>
        public Schema(string[] fieldDisplayNames)
        {
            MetaDataManager mdm = MetaDataManager.theMDM;
            int i = 0;
            foreach (string fieldName in fieldDisplayNames)
            {
                FieldInfo fieldInfo = mdm.GetFieldByDisplayName(fieldName);
                if (fieldInfo != null)
                {
                    Fields.Add(fieldInfo);
                    m_fieldPosByName[fieldInfo.Name] = i;
                    m_fieldPosByDisplayName[fieldInfo.DisplayName] = i++;
                }
            }
        }


        // defensive construction just in case the saved field list has changed
        public Schema(string fields)
        {
            string[] fieldNames = fields.Split(',');

            //If found, ControlPanel will reset user saved Blotter
            bool hadInvalid = false;

            int i = 0;
            MetaDataManager mdm = MetaDataManager.theMDM;
            foreach (string fieldName in fieldNames)
            {
                // Each entry is tried as an internal name, then as a display name. Example:
                // "A,Bogus,C" with A and C known gives A at 0, C at 1 and HadInvalid true. An
                // empty input or a trailing comma yields an empty entry, which also sets
                // HadInvalid.
                FieldInfo fieldInfo = mdm.GetFieldByName(fieldName);
                if (fieldInfo == null)
                    fieldInfo = mdm.GetFieldByDisplayName(fieldName);
                if (fieldInfo == null)
                {
                    // do extra checks because it is possible to have multiple broker and strategy fields
                    if (!fieldName.StartsWith("Broker Field") && 
                        !fieldName.StartsWith("Strategy Name"))
                    {
                        hadInvalid = true;
                        continue;
                    }

                    // Entries with these prefixes get one more pass over the Input category,
                    // matching the display name exactly and taking the first hit.
                    FieldInfo[] data = mdm.GetFieldsByCategory(Category.Input);
                    foreach (FieldInfo fi in data)
                        if (fi.DisplayName == fieldName)
                        {
                            fieldInfo = fi;
                            break;
                        }
                    // if it is not a broker/strategy field then field is invalid
                    if (fieldInfo == null)
                    {
                        hadInvalid = true;
                        continue;
                    }
                }

                Fields.Add(fieldInfo);
                m_fieldPosByName[fieldInfo.Name] = i;
                m_fieldPosByDisplayName[fieldInfo.DisplayName] = i++;
            }

            HadInvalid = hadInvalid;
        }

        public Schema()
        {
        }

        public bool HadInvalid { get; private set; }

        public int Length
        {
            get { return m_fields.Count; }
        }

        /// <summary>
        /// Out-of-range positions, including -1 from the lookups below, return null instead of
        /// throwing.
        /// </summary>
        public FieldInfo GetFieldAt(int pos)
        {
            if (pos >= 0 && pos < m_fields.Count)
                return m_fields[pos];
            return null;
        }

        public int GetFieldPosByDisplayName(string fieldDisplayName)
        {
            if (!m_fieldPosByDisplayName.ContainsKey(fieldDisplayName))
                return -1;
            return m_fieldPosByDisplayName[fieldDisplayName];
        }

        public int GetFieldPosByName(string fieldName)
        {
            if (!m_fieldPosByName.ContainsKey(fieldName))
                return -1;
            return m_fieldPosByName[fieldName];
        }

        public FieldInfo GetFieldByDisplayName(string fieldDisplayName)
        {
            if (!m_fieldPosByDisplayName.ContainsKey(fieldDisplayName))
                return null;
            return m_fields[m_fieldPosByDisplayName[fieldDisplayName]];
        }

        public FieldInfo GetFieldByName(string fieldName)
        {
            if (!m_fieldPosByName.ContainsKey(fieldName))
                return null;
            return m_fields[m_fieldPosByName[fieldName]];
        }

        /// <summary>
        /// Returns the backing list itself, so items added through it directly get no entries in
        /// the position maps.
        /// </summary>
        public List<FieldInfo> Fields
        {
            get { return m_fields; }
        }

        /// <summary>
        /// The argument is checked against internal names and then resolved as a display name.
        /// Returns false for a known name, an unresolvable one or a display name already present,
        /// and true after appending at index Count - 1.
        /// </summary>
        public bool AppendFieldName(string fieldName)
        {
            if (m_fieldPosByName.ContainsKey(fieldName))
                return false;

            FieldInfo fieldInfo = MetaDataManager.theMDM.GetFieldByDisplayName(fieldName);

            if (fieldInfo == null || m_fieldPosByDisplayName.ContainsKey(fieldInfo.DisplayName))
                return false;

            Fields.Add(fieldInfo);
            m_fieldPosByName[fieldInfo.Name] = Fields.Count - 1;
            m_fieldPosByDisplayName[fieldInfo.DisplayName] = Fields.Count - 1;
            return true;
        }


    }


}
