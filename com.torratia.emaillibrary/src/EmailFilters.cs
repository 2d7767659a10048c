/*
 * Loads an email account's filters from a typed data set and tests a mail message against them,
 * returning the filters it satisfies. The data-set constructor builds one EmailFilter per stored
 * row, in sort order, each with its condition items and action items from child rows. MatchFound
 * walks the enabled filters in list order and evaluates each condition item through
 * CompareObjectValues, which picks a typed comparison helper by field kind. It records each item's
 * result on the item itself, then combines the results according to the filter's match condition.
 * HeaderFiltersOnly reports whether any enabled filter needs more than header data.
 * ActionObjectList is a list of action objects with a lookup by action ID.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Net.Mail;


namespace com.torratia.emaillibrary
{
	/// <summary>
	/// Summary description for EmailFilters.
	/// </summary>
    public class EmailFilters : List<EmailFilter>
    {
        /// <summary>
        /// Returns whether the filters use only header information.
        /// If they do, then we only need header information to filter, and we can save bandwidth.
        /// </summary>
        public bool HeaderFiltersOnly
        {
            // Only enabled filters are considered. Any enabled MatchAllMessages filter, or any
            // attachment or size item, needs the message body, so the result becomes false. Once
            // false, it never returns to true.
            get
            {
                // Starting at true means an empty list, or one whose filters are all disabled,
                // reports header-only filtering.
                bool headerFilterOnly = true;

                foreach (EmailFilter filter in this)
                {
                    if (filter.Enabled)
                    {
                        if (filter.FilterMatchCondition == FilterMatchConditionType.MatchAllMessages)
                        {
                            headerFilterOnly = false;
                            break;
                        }
                        else
                        {
                            // Only the attachment content type, attachment name and size items
                            // force a false result; subject, address, date, priority and age items
                            // leave it unchanged.
                            foreach (UserSelectedFilterItem item in filter.UserSelectedFilterItems)
                            {
                                switch ((FilterListEnum)item.FilterObjectID)
                                {
                                    case FilterListEnum.AttachmentContentType:
                                    case FilterListEnum.AttachmentName:
                                    case FilterListEnum.Size:
                                        headerFilterOnly = false;
                                        break;
                                }
                            }
                        }
                    }
                }

                return headerFilterOnly;
            }
        }

		/// <summary>
		/// Constructor with no data.
		/// </summary>
		public EmailFilters() : base()
        {
        }

        /// <summary>
        /// Initialize with a data set.
        /// </summary>
        /// <param name="persistData">Data access class</param>
        /// <param name="accountID"></param>
        public EmailFilters(Persist persistData, int accountID)
            : base()
        {
            // The list is cleared so it holds only what this account's rows produce.
            this.Clear();

            // If no account row has this ID, nothing is loaded and the list stays empty.
            Persist.EmailAccountsRow emailAccountsRow = persistData.EmailAccounts.FindByID(accountID);
            if (emailAccountsRow != null)
            {
				string filter = String.Format("EmailAccountID={0}", emailAccountsRow.ID.ToString());
				// Rows are selected by account and sorted on the sortorder column, so filters are
				// added in that order, and that order is the one MatchFound evaluates them in and
				// returns matches in.
				DataRow[] rows = persistData.Filters.Select(filter, "sortorder");

				foreach (DataRow row in rows)
				{
					Persist.FiltersRow filtersRow = (Persist.FiltersRow) row;
					// Only rows whose typed EmailAccountID equals accountID become filters.
					if (filtersRow.EmailAccountID == accountID)
					{
						EmailFilter emailFilter = new EmailFilter();
						emailFilter.ID = filtersRow.ID;
						emailFilter.FilterName = filtersRow.FilterName;
						emailFilter.Enabled = filtersRow.Enabled;
						// The stored integer is cast straight to the enum with no range check; a
						// value that names no known condition is kept as it is.
						emailFilter.FilterMatchCondition = (FilterMatchConditionType)filtersRow.FilterMatchCondition;

						// Each child row reached through the Filters_FilterMatchChoices relation
						// becomes one condition item holding the object ID, operator ID and
						// compared value.
						foreach (DataRow filterRow in filtersRow.GetChildRows("Filters_FilterMatchChoices"))
						{
							Persist.FilterMatchChoicesRow filterMatchRow = (Persist.FilterMatchChoicesRow)filterRow;
							emailFilter.UserSelectedFilterItems.Add(new UserSelectedFilterItem(filterMatchRow.FilterObjectID,
								filterMatchRow.FilterObjectOperatorID, filterMatchRow.Value));
						}

						// Each child row reached through the Filters_ActionMatchChoices relation
						// becomes one action item holding the action ID, target and value.
						foreach (DataRow actionRow in filtersRow.GetChildRows("Filters_ActionMatchChoices"))
						{
							Persist.ActionMatchChoicesRow actionMatchRow = (Persist.ActionMatchChoicesRow)actionRow;
							emailFilter.UserSelectedActionItems.Add(new UserSelectedActionItem(actionMatchRow.FilterActionID,
								actionMatchRow.FilterActionTarget, actionMatchRow.FilterActionValue));
						}

						this.Add(emailFilter);
					}
				}
			}
		}


        /// <summary>
        /// Compare strings in lowercase
        /// </summary>
        /// <param name="emailPart"></param>
        /// <param name="filterPart"></param>
        /// <param name="comparison"></param>
        /// <returns></returns>
        private bool CompareSubstringMatch(string emailPart, string filterPart, ComparisonEnum comparison)
        {
			// Only the message text is lowercased here, so filterPart must already be lowercase,
			// as CompareObjectValues provides it. Example: subject "Invoice 42" becomes "invoice
			// 42", so contains "invoice" is true; an uppercase filter value passed directly would
			// never match.
			emailPart = emailPart.ToLower();

			// Operators with no case here, such as the numeric or date ones, fall through to
			// false.
			switch (comparison)
            {
                case ComparisonEnum.contains:
					if (emailPart.Contains(filterPart))
                        return true;
                    break;

                case ComparisonEnum.does_not_contain:
					if (!emailPart.Contains(filterPart))
                        return true;
                    break;

                case ComparisonEnum._is_:
					// Equals and Contains compare ordinally, while StartsWith and EndsWith use the
					// current culture.
					return emailPart.Equals(filterPart);

                case ComparisonEnum.is_not:
					return (!emailPart.Equals(filterPart));

                case ComparisonEnum.begins_with:
					if (emailPart.StartsWith(filterPart))
                        return true;
                    break;

                case ComparisonEnum.ends_with:
					if (emailPart.EndsWith(filterPart))
                        return true;
                    break;
            }
            return false;
		}


        /// <summary>
        /// Compare two objects for priority.
        /// </summary>
        /// <param name="emailObjectValue"></param>
        /// <param name="emailFilterValue"></param>
        /// <param name="comparison"></param>
        /// <returns></returns>
        private bool CompareValues(MailPriority emailObjectValue, MailPriority emailFilterValue, ComparisonEnum comparison)
        {
			// Rank is worked out case by case because the enum's numeric values (Normal 0, Low 1,
			// High 2) do not follow the order Low < Normal < High.
			switch (comparison)
			{
				case ComparisonEnum._is_:
					if (emailObjectValue != emailFilterValue)
						return false;
					else
						return true;

				case ComparisonEnum.is_not:
					if (emailObjectValue != emailFilterValue)
						return true;
					else
						return false;

				// Example: a Normal message tested against a Low filter value gives true, and a
				// Low message is never higher than anything.
				case ComparisonEnum.is_higher_than:
					if (emailObjectValue == emailFilterValue)
						return false;
					switch (emailObjectValue)
					{
						case MailPriority.High:
							return true;

						case MailPriority.Normal:
							if (emailFilterValue == MailPriority.Low)
								return true;
							else
								return false;

						case MailPriority.Low:
							return false;
					}
					break;

				// Example: a Normal message against a High filter value gives true, and a High
				// message is never lower than anything.
				case ComparisonEnum.is_lower_than:
					if (emailObjectValue == emailFilterValue)
						return false;
					switch (emailObjectValue)
					{
						case MailPriority.High:
							return false;

						case MailPriority.Normal:
							if (emailFilterValue == MailPriority.High)
								return true;
							else
								return false;

						case MailPriority.Low:
							return true;
					}
					break;
			}
			// Operators with no priority meaning, such as is_greater_than or contains, give false.
			return false;
		}


		/// <summary>
		/// Compare two integers.
		/// </summary>
		/// <param name="emailObjectValue"></param>
		/// <param name="emailFilterValue"></param>
		/// <param name="comparison"></param>
		/// <returns></returns>
		private bool CompareValues(Int32 emailObjectValue, Int32 emailFilterValue, ComparisonEnum comparison)
		{
			// is_greater_than and is_higher_than are both strict greater-than, and is_less_than
			// and is_lower_than are both strict less-than. Example: age 10 against filter 7 with
			// is_greater_than gives true, but 7 against 7 gives false.
			switch (comparison)
			{
				case ComparisonEnum._is_:
					if (emailObjectValue != emailFilterValue)
						return false;
					else
						return true;

				case ComparisonEnum.is_not:
					if (emailObjectValue != emailFilterValue)
						return true;
					else
						return false;

				case ComparisonEnum.is_greater_than:
					if (emailObjectValue <= emailFilterValue)
						return false;
					return true;

				case ComparisonEnum.is_higher_than:
					if (emailObjectValue <= emailFilterValue)
						return false;
					return true;

				case ComparisonEnum.is_less_than:
					if (emailObjectValue >= emailFilterValue)
						return false;
					return true;

				case ComparisonEnum.is_lower_than:
					if (emailObjectValue >= emailFilterValue)
						return false;
					return true;

				// Text operators such as contains have no numeric meaning and give false.
				default:
					return false;
			}
		}


		/// <summary>
		/// Compare two decimals.
		/// </summary>
		/// <param name="emailObjectValue"></param>
		/// <param name="emailFilterValue"></param>
		/// <param name="comparison"></param>
		/// <returns></returns>
		private bool CompareValues(Decimal emailObjectValue, Decimal emailFilterValue, ComparisonEnum comparison)
		{
			// Same rules as the integer overload. Example: a size of 2048 against 1024.5 with
			// is_greater_than gives true.
			switch (comparison)
			{
				case ComparisonEnum._is_:
					if (emailObjectValue != emailFilterValue)
						return false;
					else
						return true;

				case ComparisonEnum.is_not:
					if (emailObjectValue != emailFilterValue)
						return true;
					else
						return false;

				case ComparisonEnum.is_greater_than:
					if (emailObjectValue <= emailFilterValue)
						return false;
					return true;

				case ComparisonEnum.is_higher_than:
					if (emailObjectValue <= emailFilterValue)
						return false;
					return true;

				case ComparisonEnum.is_less_than:
					if (emailObjectValue >= emailFilterValue)
						return false;
					return true;

				case ComparisonEnum.is_lower_than:
					if (emailObjectValue >= emailFilterValue)
						return false;
					return true;

				default:
					return false;
			}
		}


		/// <summary>
		/// Compare two dates.
		/// </summary>
		/// <param name="emailObjectValue"></param>
		/// <param name="emailFilterValue"></param>
		/// <param name="comparison"></param>
		/// <returns></returns>
		private bool CompareValues(DateTime emailObjectValue, DateTime emailFilterValue, ComparisonEnum comparison)
		{
			// Comparison uses the calendar days of the two dates; the time of day is ignored.
			// Example: the evening before the filter date gives Days -1, so _is_ is false and
			// is_before is true.
			TimeSpan span = emailObjectValue.Date.Subtract(emailFilterValue.Date);
			switch (comparison)
			{
				case ComparisonEnum._is_:
					if (span.Days != 0)
						return false;
					return true;

				case ComparisonEnum.is_not:
					if (span.Days != 0)
						return true;
					else
						return false;

				case ComparisonEnum.is_greater_than:
					if (span.Days <= 0)
						return false;
					return true;

				case ComparisonEnum.is_higher_than:
					if (span.Days <= 0)
						return false;
					return true;

				case ComparisonEnum.is_less_than:
					if (span.Days >= 0)
						return false;
					return true;

				case ComparisonEnum.is_lower_than:
					if (span.Days >= 0)
						return false;
					return true;

				// is_before acts like is_less_than and is_after acts like is_greater_than, all on
				// whole-day differences.
				case ComparisonEnum.is_before:
					if (span.Days >= 0)
						return false;
					return true;

				case ComparisonEnum.is_after:
					if (span.Days <= 0)
						return false;
					return true;

				default:
					return false;
			}
		}


        /// <summary>
        /// Check the filter item against an email item to determine if there is a match.
        /// </summary>
        /// <param name="filterName"></param>
        /// <param name="emailObject"></param>
        /// <param name="userSelectedFilterItem"></param>
        /// <returns></returns>
        private bool CompareObjectValues(FilterListEnum filterName, object emailObject, UserSelectedFilterItem userSelectedFilterItem)
        {
            string optionName = UserSelectedFilterItem.GetFilterObjectName(userSelectedFilterItem.FilterObjectID);
            // The operator comes from the pair of object ID and operator ID, so the same operator
            // ID can mean different comparisons for different fields.
            ComparisonEnum comparison = UserSelectedFilterItem.GetComparisonEnum(userSelectedFilterItem.FilterObjectID, userSelectedFilterItem.FilterObjectOperatorID);
			// The filter value is lowercased once here for the text, number and priority cases.
			// The date case reads the raw Value instead.
			String filterValueAsString = userSelectedFilterItem.Value.ToLower();

            //	Handle all filters
			switch (filterName)
            {
                // Handle String.Compare types of filters
                case FilterListEnum.Subject:
			    // The text fields all use the lowercase substring helper with the lowercased
			    // filter value, which makes these matches case-insensitive.
			    case FilterListEnum.To:
                case FilterListEnum.CC:
                case FilterListEnum.From:
                case FilterListEnum.To_or_CC:
                case FilterListEnum.AttachmentName:
                    // emailObject is cast to string, so callers must pass strings for these kinds.
                    return CompareSubstringMatch((string)emailObject,
												filterValueAsString,
                                                comparison);

                case FilterListEnum.Age_In_Days:
                    Int32 valueInt32;
					Int32 userSelectedFilterInt32;
					// The age arrives as a day count in text and is parsed again; if either side
					// fails to parse, the case ends with false. Example: "3" against "7" with
					// is_less_than gives true.
					if (Int32.TryParse(emailObject.ToString(), out valueInt32) &&
						Int32.TryParse(filterValueAsString, out userSelectedFilterInt32))
                    {
						return CompareValues(valueInt32, userSelectedFilterInt32, comparison);
                    }
                    break;

				case FilterListEnum.Size:
					Decimal valueDecimal;
					Decimal userSelectedFilterDecimal;
					// The size arrives as the text of a length; a non-numeric filter value gives
					// false.
					if (Decimal.TryParse((string)emailObject, out valueDecimal) &&
						Decimal.TryParse(filterValueAsString, out userSelectedFilterDecimal))
					{
						return CompareValues(valueDecimal, userSelectedFilterDecimal, comparison);
					}
					break;

				case FilterListEnum.AttachmentContentType:
                    // A content type is compared ignoring case, with the chosen operator.
                    return CompareSubstringMatch((string)emailObject, filterValueAsString, comparison);

				case FilterListEnum.Date:
					DateTime valueDateTime;
					DateTime userSelectFilterDateTime;
					// The message date goes through ToString and TryParse in the current culture,
					// and the filter date is parsed from the raw Value, not the lowercased copy; a
					// parse failure on either side gives false.
					if (DateTime.TryParse(emailObject.ToString(), out valueDateTime) &&
						DateTime.TryParse(userSelectedFilterItem.Value, out userSelectFilterDateTime))
                    {
						return CompareValues(valueDateTime, userSelectFilterDateTime, comparison);
                    }
					break;

				case FilterListEnum.Priority:
					try
					{
						MailPriority filterPriority;
						// Filter text "0" maps to Low and "2" maps to High; any other text,
						// including "1" or an empty string, maps to Normal.
						if (filterValueAsString == "0")
							filterPriority = MailPriority.Low;
						else
							if (filterValueAsString == "2")
								filterPriority = MailPriority.High;
							else
								filterPriority = MailPriority.Normal;

						// emailObject is unboxed as MailPriority; if it holds another type, the
						// exception is caught and the case gives false.
						return CompareValues((MailPriority)emailObject, filterPriority, comparison);
					}
					catch
					{
					}
					break;
			}

            // Field kinds without a case here, and every failed parse or conversion above, give no
            // match.
            return false;
        }

       /// <summary>
        /// Find a filter in the collection
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        public EmailFilter FindFilter(EmailFilter filter)
        {
            // Returns the first element for which == with the argument holds, or the default value
            // when there is none.
            return this.Find(delegate(EmailFilter emailFilter)
            {
                return (emailFilter == filter);
            });
        }

		/// <summary>
		/// Determines whether an email message  matches at least one filter in the filter object.
		/// </summary>
		/// <param name="emailMessage"></param>
		/// <param name="emailFilters">The filters that match</param>
		/// <returns>True if filters match</returns>
		public bool MatchFound(TorraTiaMailMessage emailMessage, out EmailFilters emailFilters)
        {
            // A fresh list on each call collects the matching filters in the order this list holds
            // them.
            emailFilters = new EmailFilters();

            bool matchFound = false;
            foreach (EmailFilter filter in this)
            {
                // Disabled filters are never added, whatever their conditions.
                if (filter.Enabled)
                {
                   
                    // A match-all-messages filter is added without looking at its items or the
                    // message. It is neither of the two conditions tested below, so it is not
                    // added a second time.
                    if (filter.FilterMatchCondition == FilterMatchConditionType.MatchAllMessages)
                    {
                        emailFilters.Add(filter);
                        matchFound = true;
                    }
                    else
                    {
                        // Set when the file-transfer shortcut below has already added this filter.
                        bool skipToNextEmailFilter = false;
                        // Check if this is a ticket re-transfer. If so, then we do not filter it.
                        // This first check looks for a move action.
                      
                        foreach (UserSelectedActionItem userSelectedActionItem in filter.UserSelectedActionItems)
                        {
                            // Only filters with a move-to action take part in the file-transfer
                            // check; for such a message the filter counts as matched whatever its
                            // condition items say.
                            if (userSelectedActionItem.actionObjectID == (int)ActionValues.ActionListEnum.MoveToActionItem)
                            {
                                // When no header data is held yet, it is filled by parsing the
                                // body. Any exception is swallowed, so the check goes on with
                                // whatever HeaderData then holds.
                                if (emailMessage.HeaderData.Length == 0)
                                {
                                    try
                                    {
                                        string t;
                                        emailMessage.BodyToProperties(out t);
                                    }
                                    catch
                                    {
                                    }
                                }

                                // This second check is looking into the header data for the subject line.
                                // If it is a file transfer, then this is the file transfer ticket.
                                // Pass it off so it can be processed.
                                if (emailMessage.Subject.Contains(Constants.FileTransferSubject) ||
                                emailMessage.HeaderData.Contains(Constants.FileTransferSubject) ||
                                emailMessage.HeaderData.Contains(Constants.OutlookFileTransferSubject))
                                {
                                    emailFilters.Add(filter);
                                    matchFound = true;
                                    skipToNextEmailFilter = true;
                                    break;
                                }
                            }
                        }
                        // Skips item evaluation and the condition step, so the shortcut adds the
                        // filter exactly once.
                        if (skipToNextEmailFilter)
                            continue;
                        // End of check.

                        // iterate through the things in the filter
                        foreach (UserSelectedFilterItem userSelectedFilterItem in filter.UserSelectedFilterItems)
                        {
                            // this is a flag that checks to see if there is a filter match
                            userSelectedFilterItem.MatchFound = false;
                            //  initialize the filter values to true
                            bool subjectMatch = true;
                            bool toMatch = true;
                            bool toOrCCMatch = true;
                            bool ccMatch = true;
                            bool fromMatch = true;
                            bool sizeMatch = true;
                            bool ageMatch = true;
                            bool attachmentContentTypeMatch = true;
                            bool attachmentNameMatch = true;
                            bool dateMatch = true;
                            bool priorityMatch = true;
                            // Exactly one case runs per item, so at most one flag becomes false.
                            // An object ID that names none of these cases leaves every flag true,
                            // and the item counts as matched.
                            switch ((FilterListEnum)userSelectedFilterItem.FilterObjectID)
                            {
                                case FilterListEnum.Subject:
                                    // An empty subject is not compared, so the item counts as
                                    // matched whatever its operator.
                                    if (emailMessage.Subject.Length > 0)
                                        if (!CompareObjectValues(FilterListEnum.Subject, emailMessage.Subject, userSelectedFilterItem))
                                            subjectMatch = false;
                                    break;

                                case FilterListEnum.To:
                                    // Every non-empty To address must satisfy the item, and the
                                    // first failure ends the loop. With no To addresses the item
                                    // counts as matched. Example: contains "x" with To "ann@x" and
                                    // "bob@y" gives false.
                                    for (int i = 0; i < emailMessage.NumTo; ++i)
                                    {
                                        if (emailMessage.GetTo(i).Length > 0)
                                            if (!CompareObjectValues(FilterListEnum.To, emailMessage.GetTo(i), userSelectedFilterItem))
                                            {
                                                toMatch = false;
                                                break;
                                            }
                                    }
                                    break;

                                case FilterListEnum.CC:
                                    // CC addresses follow the same every-address rule as To.
                                    for (int i = 0; i < emailMessage.NumCC; ++i)
                                    {
                                        if (emailMessage.GetCC(i).Length > 0)
                                            if (!CompareObjectValues(FilterListEnum.CC, emailMessage.GetCC(i), userSelectedFilterItem))
                                            {
                                                ccMatch = false;
                                                break;
                                            }
                                    }
                                    break;

                                // To_or_CC is satisfied when any non-empty To or CC address
                                // satisfies the item. For "is not" and "does not contain" every
                                // such address must satisfy it, so that no To or CC address is or
                                // contains the value.
                                case FilterListEnum.To_or_CC:
                                    // The operator is looked up here only to choose between the
                                    // any-address and every-address modes.
                                    ComparisonEnum toOrCCComparison = UserSelectedFilterItem.GetComparisonEnum(userSelectedFilterItem.FilterObjectID, userSelectedFilterItem.FilterObjectOperatorID);
                                    bool anyAddress = (toOrCCComparison != ComparisonEnum.is_not && toOrCCComparison != ComparisonEnum.does_not_contain);
                                    // The starting value is the result when no address decides.
                                    // Example: contains "bob" with To "alice" and CC "bob" starts
                                    // false, finds nothing in To and turns true on the CC address.
                                    // does_not_contain "bob" starts true, and the CC address makes
                                    // the compare false, which equals anyAddress, so the result
                                    // turns false.
                                    toOrCCMatch = !anyAddress;
                                    // Each loop stops at the first deciding address. The CC loop
                                    // still runs after To has decided, but it can only set the
                                    // same value again.
                                    for (int i = 0; i < emailMessage.NumTo; ++i)
                                    {
                                        if (emailMessage.GetTo(i).Length > 0)
                                            if (CompareObjectValues(FilterListEnum.To, emailMessage.GetTo(i), userSelectedFilterItem) == anyAddress)
                                            {
                                                toOrCCMatch = anyAddress;
                                                break;
                                            }
                                    }

                                    for (int i = 0; i < emailMessage.NumCC; ++i)
                                    {
                                        if (emailMessage.GetCC(i).Length > 0)
                                            if (CompareObjectValues(FilterListEnum.CC, emailMessage.GetCC(i), userSelectedFilterItem) == anyAddress)
                                            {
                                                toOrCCMatch = anyAddress;
                                                break;
                                            }
                                    }
                                    break;

                                case FilterListEnum.From:
                                    // An empty From is not compared, so the item counts as
                                    // matched.
                                    if (emailMessage.From.Length > 0)
                                        if (!CompareObjectValues(FilterListEnum.From, emailMessage.From, userSelectedFilterItem))
                                            fromMatch = false;
                                    break;

                                // Status and CustomField items throw. A filter using them aborts
                                // the whole MatchFound call, not just that filter.
                                case FilterListEnum.Status:
                                    // Not currently supported
                                    throw new Exception("Status is not currently supported");

                                case FilterListEnum.Age_In_Days:
                                    // Days is the whole-day part of the difference, truncated.
                                    // Example: a message 36 hours old gives "1", and a date in the
                                    // future gives zero or a negative count.
                                    TimeSpan span = DateTime.Now.Subtract(emailMessage.EmailDate);
                                    if (!CompareObjectValues(FilterListEnum.Age_In_Days, span.Days.ToString(), userSelectedFilterItem))
                                        ageMatch = false;
                                    break;

                                case FilterListEnum.AttachmentContentType:
                                    // Every attachment's content type must satisfy the item; with
                                    // no attachments the item counts as matched. The loop does not
                                    // stop early, but later attachments cannot turn the flag back
                                    // to true.
                                    for (int i = 0; i < emailMessage.NumAttachments; ++i)
                                    {
                                        if (!CompareObjectValues(FilterListEnum.AttachmentContentType, emailMessage.GetAttachmentContentType(i), userSelectedFilterItem))
                                            attachmentContentTypeMatch = false;
                                    }
                                    break;

                                case FilterListEnum.AttachmentName:
                                    // Attachment names follow the same every-attachment rule as
                                    // content types.
                                    for (int i = 0; i < emailMessage.NumAttachments; ++i)
                                    {
                                        if (!CompareObjectValues(FilterListEnum.AttachmentName, emailMessage.GetAttachmentFilename(i), userSelectedFilterItem))
                                            attachmentNameMatch = false;
                                    }
                                    break;

                                case FilterListEnum.CustomField:
                                    // Not currently supported
                                    throw new Exception("CustomField not supported in EmailFilters");

                                case FilterListEnum.Date:
                                    // The date is passed boxed as a DateTime and is compared by
                                    // calendar day.
                                    if (!CompareObjectValues(FilterListEnum.Date, emailMessage.EmailDate, userSelectedFilterItem))
                                        dateMatch = false;
                                    break;

                                case FilterListEnum.Priority:
                                    // The priority is passed boxed as a MailPriority, which is
                                    // what the priority branch unboxes.
                                    if (!CompareObjectValues(FilterListEnum.Priority, emailMessage.Priority, userSelectedFilterItem))
                                        priorityMatch = false;
                                    break;

                                case FilterListEnum.Size:
                                    // The size is the length of the message's whole MIME text.
                                    if (!CompareObjectValues(FilterListEnum.Size, emailMessage.GetMime().Length.ToString(), userSelectedFilterItem))
                                        sizeMatch = false;
                                    break;
                            }

                            // Only one flag can be false, so this test comes down to the flag of
                            // the field this item checks.
                            if ((subjectMatch == true) &&
                                (toMatch == true) &&
                                (toOrCCMatch == true) &&
                                (ccMatch == true) &&
                                (fromMatch == true) &&
                                (sizeMatch == true) &&
                                (ageMatch == true) &&
                                (attachmentContentTypeMatch == true) &&
                                (attachmentNameMatch == true) &&
                                (dateMatch == true) &&
                                (priorityMatch == true)
                                )
                            {
                                // The result is stored on the shared item object, and the
                                // condition step below reads it from there; each evaluation resets
                                // it to false first.
                                userSelectedFilterItem.MatchFound = true;
                            }
                        }
                    }

                    // It's a match only if the filter contains ALL of the elements.
                    if (filter.FilterMatchCondition == FilterMatchConditionType.MatchAllConditions)
                    {
                       // A filter with no condition items never matches under all-conditions.
                       // Example: three items with one unmatched gives no match.
                       bool allElementsMatch = ((filter.UserSelectedFilterItems.Count == 0) ? false : true);

                        foreach (UserSelectedFilterItem userSelectedFilterItem in filter.UserSelectedFilterItems)
                        {
                            if (userSelectedFilterItem.MatchFound == false)
                            {
                                allElementsMatch = false;
                                break;
                            }
                        }

                        if (allElementsMatch)
                        {
                            emailFilters.Add(filter);
                            matchFound = true;
                        }
                    }
                    // It's a match if the filter contains at least one of the elements.
                    else if (filter.FilterMatchCondition == FilterMatchConditionType.MatchAny)
                    {
                        // A single matched item is enough, and a filter with no items never
                        // matches this way.
                        foreach (UserSelectedFilterItem userSelectedFilterItem in filter.UserSelectedFilterItems)
                        {
                            if (userSelectedFilterItem.MatchFound == true)
                            {
                                emailFilters.Add(filter);
                                matchFound = true;
                                break;
                            }
                        }
                    }
                }
            }
            // True exactly when at least one filter was added; otherwise the returned list is
            // empty.
            return matchFound;
        }


		/// <summary>
		/// Determines whether an email message  matches at least one filter in the filter object.
		/// </summary>
		/// <param name="emailMessage"></param>
		/// <returns>True if filters match</returns>
		public bool MatchFound(TorraTiaMailMessage emailMessage)
		{
			// This instance is replaced by the out argument, and the list of matching filters is
			// then discarded.
			EmailFilters emailFilters = new EmailFilters();
			return MatchFound(emailMessage, out emailFilters);
		}
    }


    /// <summary>
    /// This class is a list of ActionObjects
    /// </summary>
    public class ActionObjectList : System.Collections.Generic.List<ActionObject>
    {
        /// <summary>
        /// Linear search that returns the first action object whose ID equals id, or null when none
        /// does.
        /// </summary>
        public new ActionObject Find(ActionValues.ActionListEnum id)
        {
            foreach (ActionObject actionObject in this)
            {
                if (actionObject.ID == id)
                {
                    return actionObject;
                }
            }
            return null;
        }
    }
}
