/*
 * Defines the filter model: a filter holds match conditions (a field, an operator and a value) and
 * actions, and FilterValues' static constructor builds the catalogue of fields and the operators
 * each offers. Condition items store plain ints, which are resolved through
 * FilterValues.FilterObjects, indexed by field, and then through that field's operator list. The
 * int values of FilterListEnum and ComparisonEnum are therefore the stored IDs, so reordering or
 * inserting members changes what saved IDs mean.
 */
using System;
using System.Collections.Generic;

namespace com.torratia.emaillibrary
{
    public enum FilterMatchConditionType
    {
        MatchAllConditions,
        MatchAny,
        MatchAllMessages
    }

    /// <summary>The message fields a filter item can test; the value is the item's FilterObjectID.</summary>
    public enum FilterListEnum
    {
        Subject,
        From,
        To,
        CC,
        To_or_CC,
        Date,
        Age_In_Days,
        Size,
        Priority,
        Status,
        AttachmentName,
        AttachmentContentType,
        CustomField
    }

    /// <summary>The comparisons; the value is also the operator ID a filter item stores.</summary>
    public enum ComparisonEnum
    {
        _is_,
        is_not,
        contains,
        does_not_contain,
        begins_with,
        ends_with,
        is_greater_than,
        is_less_than,
        is_higher_than,
        is_lower_than,
        is_before,
        is_after
    }

    public class EmailFilter
    {
        /// <summary>
        /// Defaults for a new filter: ID -1, enabled, all conditions must match, and empty
        /// condition and action lists.
        /// </summary>
        public int ID = -1;
        public String FilterName = "";
        public bool Enabled = true;
        public FilterMatchConditionType FilterMatchCondition = FilterMatchConditionType.MatchAllConditions;
        public UserSelectedFilterItemList UserSelectedFilterItems = new UserSelectedFilterItemList();
        public UserSelectedActionItemList UserSelectedActionItems = new UserSelectedActionItemList();
    }

    /// <summary>One condition of a filter: a field, an operator offered for that field, and a value.</summary>
    public class UserSelectedFilterItem
    {
        /// <summary>
        /// Both IDs are resolved through FilterValues: FilterObjectID indexes FilterObjects, and
        /// FilterObjectOperatorID is a ComparisonEnum value.
        /// </summary>
        public int FilterObjectID;
        public int FilterObjectOperatorID;
        public String Value = "";
        /// <summary>
        /// Starts false; the constructor does not set it.
        /// </summary>
        public bool MatchFound = false;

        public UserSelectedFilterItem(int filterObjectID, int filterObjectOperatorID, string value)
        {
            FilterObjectID = filterObjectID;
            FilterObjectOperatorID = filterObjectOperatorID;
            Value = value;
        }

        public static string GetFilterObjectName(int filterObjectID)
        {
            // The ID is used as a list index, which works only because FilterObjects is filled in
            // FilterListEnum order. An ID outside 0 to 12 throws ArgumentOutOfRangeException.
            return FilterValues.FilterObjects[filterObjectID].Description;
        }

        /// <summary>An operator the field does not offer compares as _is_.</summary>
        public static ComparisonEnum GetComparisonEnum(int filterObjectID, int filterObjectOperatorID)
        {
            // A field ID outside FilterObjects throws here, as in GetFilterObjectName, before any
            // operator is checked.
            FilterObjectOperator item = FilterValues.FilterObjects[filterObjectID].FilterObjectOperators.GetItem(filterObjectOperatorID);
            return item == null ? ComparisonEnum._is_ : item.Value;
        }
    }

    /// <summary>One action of a filter: the action (an ActionListEnum value), its target and a value.</summary>
    public class UserSelectedActionItem
    {
        public int actionObjectID;
        public string actionTargetID = "";
        public string Value = "";

        public UserSelectedActionItem(int actionObjectID, string actionTargetID, string value)
        {
            this.actionObjectID = actionObjectID;
            this.actionTargetID = actionTargetID;
            Value = value;
        }
    }

    public class UserSelectedActionItemList : List<UserSelectedActionItem> { }

    public class ActionObject
    {
        public ActionValues.ActionListEnum ID;
        public String Description = "";
    }

    public class ActionValues
    {
        /// <summary>The action IDs a filter's action items store.</summary>
        public enum ActionListEnum
        {
            Print,
            Clear,
            Delete,
            Save,
            Listener,
            Reply,
            Forward,
            Template,
            MoveToActionItem,
            AddtoBlacklist,
            AddtoContacts,
            DeleteMessageOnServer,
            EncryptSecureAndSendAttachment,
            ManageUser,
            PlugIn,
            SaveAllAttachments,
            SaveMessage,
            SaveText,
            SendToExternalApp,
            SetRead
        }

        /// <summary>Actions that plug-ins add at run time.</summary>
        public static ActionObjectList ActionObjects = new ActionObjectList();
    }

    /// <summary>
    /// The hard-coded filter fields with the operators each offers, and the lists the listener fills
    /// from its plug-ins and templates.
    /// </summary>
    public static class FilterValues
    {
        public static string AttachmentActionTargetAllID = "ALL";
        public static string NoActionTargetID = "NONE";
        /// <summary>
        /// These lists start empty; nothing in this file adds to them.
        /// </summary>
        public static List<string> SupportedAttachmentContentTypeList = new List<string>();
        public static List<string> SupportedPrintAttachmentContentTypeList = new List<string>();
        public static List<string> LoadedReplyTemplateList = new List<string>();

        /// <summary>Indexed by FilterListEnum.</summary>
        public static List<FilterObject> FilterObjects = new List<FilterObject>();

        /// <summary>
        /// Builds one FilterObject per FilterListEnum member. Enum.GetValues returns the members
        /// sorted by value, which here is declaration order, so each object's position in
        /// FilterObjects equals its field's int value, the rule the lookups above depend on.
        /// </summary>
        static FilterValues()
        {
            ComparisonEnum[] text = { ComparisonEnum._is_, ComparisonEnum.is_not, ComparisonEnum.contains, ComparisonEnum.does_not_contain, ComparisonEnum.begins_with, ComparisonEnum.ends_with };
            ComparisonEnum[] number = { ComparisonEnum._is_, ComparisonEnum.is_not, ComparisonEnum.is_greater_than, ComparisonEnum.is_less_than };
            ComparisonEnum[] date = { ComparisonEnum._is_, ComparisonEnum.is_not, ComparisonEnum.is_before, ComparisonEnum.is_after };
            ComparisonEnum[] priority = { ComparisonEnum._is_, ComparisonEnum.is_not, ComparisonEnum.is_higher_than, ComparisonEnum.is_lower_than };
            ComparisonEnum[] equality = { ComparisonEnum._is_, ComparisonEnum.is_not };
            foreach (FilterListEnum field in Enum.GetValues(typeof(FilterListEnum)))
            {
                // Fields not named in the switch (Subject, From, To, CC, To_or_CC, AttachmentName,
                // AttachmentContentType) get the text operators and the String data type.
                ComparisonEnum[] operators = text;
                TypeCode dataType = TypeCode.String;
                switch (field)
                {
                    case FilterListEnum.Age_In_Days: operators = number; dataType = TypeCode.Int32; break;
                    case FilterListEnum.Size: operators = number; dataType = TypeCode.Decimal; break;
                    case FilterListEnum.Date: operators = date; dataType = TypeCode.DateTime; break;
                    case FilterListEnum.Priority: operators = priority; dataType = TypeCode.Int32; break;
                    // Status and CustomField share one case: they offer only is and is not, and
                    // they keep the String data type.
                    case FilterListEnum.Status:
                    case FilterListEnum.CustomField: operators = equality; break;
                }
                // The description swaps underscores for spaces, so Age_In_Days becomes "Age In
                // Days" and To_or_CC becomes "To or CC".
                FilterObject filterObject = new FilterObject((int)field, field.ToString().Replace('_', ' '), dataType);
                foreach (ComparisonEnum comparison in operators)
                    filterObject.FilterObjectOperators.Add(new FilterObjectOperator((int)comparison, comparison.ToString().Trim('_').Replace('_', ' '), comparison));
                FilterObjects.Add(filterObject);
            }
        }
    }
}

namespace com.torratia.emaillibrary.entities
{
    /// <summary>Raised when an account has no filters to apply.</summary>
    public class NoFilterException : System.Exception
    {
        public NoFilterException(string message) : base(message) { }
    }
}
