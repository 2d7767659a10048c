/*
 * Plain data holders for printers, filter subjects, comparison and action operators and attachment
 * paths, plus list types that group them. A filter subject carries its own operator list, which
 * FilterObjectOperatorList.GetItem searches by ID.
 */
using System;
using System.Collections.Generic;

namespace com.torratia.emaillibrary
{
    public class UserSelectedFilterItemList : List<UserSelectedFilterItem> { }

    public class Printer
    {
        public int ID = -1;
        public String Name = "";
        public Printer(int id, String name)
        {
            ID = id;
            Name = name;
        }
    }

    public class FilterObject
    {
        /// <summary>
        /// Stays -1 when the parameterless constructor is used.
        /// </summary>
        public int ID = -1;
        public String Description = "";
        public TypeCode DataType = TypeCode.String;
        /// <summary>
        /// Each instance starts with its own empty list, and neither constructor fills it, so
        /// callers add the operators afterwards.
        /// </summary>
        public FilterObjectOperatorList FilterObjectOperators = new FilterObjectOperatorList();

        public FilterObject() {}

        public FilterObject(int filterObjectID, string filterObjectDescription, TypeCode dataType)
        {
            ID = filterObjectID;
            Description = filterObjectDescription;
            DataType = dataType;
        }


    }

    public class FilterObjectOperator
    {
        public int ID = -1;
        public String Description = "";
        public ComparisonEnum Value = ComparisonEnum._is_;

        public FilterObjectOperator(int comparisonID, string comparisonDisplay, ComparisonEnum comparisonValue)
        {
            ID = comparisonID;
            Description = comparisonDisplay;
            Value = comparisonValue;
        }
    }

    public class ActionOperator
    {
        public int ID = -1;
        public String Description = "";
        public ActionOperator(int id, string description)
        {
            ID = id;
            Description = description;
        }
    }



    public class AttachmentFilePathObject
    {
        public string FilePath = "";
        public string FileName = "";

        public AttachmentFilePathObject()
        {
        }

        public AttachmentFilePathObject(string filePath, string fileName)
        {
            FilePath = filePath;
            FileName = fileName;
        }
    }


    public class FilterObjectOperatorList : List<FilterObjectOperator>
    {
        /// <summary>
        /// Scans in list order and returns the first operator whose ID matches, so with duplicate
        /// IDs the earlier one wins; returns null when nothing matches or the list is empty.
        /// </summary>
        public FilterObjectOperator GetItem(int choiceID)
        {
            foreach (FilterObjectOperator item in this)
            {
                if (item.ID == choiceID)
                    return item;
            }
            return null;
        }
    }








}
