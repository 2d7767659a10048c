/*
 * Event data naming which filter action type, from ActionValues.ActionListEnum, a
 * FilterActionNotificationEvent handler is being told about.
 */
using System;
using com.torratia.emaillibrary;

namespace com.torratia.emaillistener
{
    public class FilterActionNotificationArgs : EventArgs
    {
        public ActionValues.ActionListEnum ActionItemType;

        public FilterActionNotificationArgs(ActionValues.ActionListEnum actionItemType)
        {
            ActionItemType = actionItemType;
        }
    }
}
