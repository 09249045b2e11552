/*
 * Looks up the DescriptionAttribute text for an AlarmType value by reflection. GetDescription
 * walks the enum's values until one equals the argument, then reads the attribute on the member
 * with that name. A value with no matching member or no attribute yields an empty string rather
 * than null.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsMessageLib.DataModel
{
    using System;
    using System.ComponentModel;
    using System.Linq;

    public static class AlarmTypeExtentions
    {
        public static string GetDescription(this AlarmType alarm)
        {
            Type type = alarm.GetType();

            foreach (AlarmType name in Enum.GetValues(type))
            {
                if (name == alarm)
                {
                    // Only the first member with this name is inspected. FirstOrDefault returns
                    // null when the member carries no DescriptionAttribute, and the null check
                    // that follows handles that case.
                    DescriptionAttribute attribute = type.GetMember(type.GetEnumName(name))[0].
                        GetCustomAttributes(typeof(DescriptionAttribute), false).FirstOrDefault() as DescriptionAttribute;
                    if (null != attribute)
                    {
                        return attribute.Description;
                    }
                }
            }

            return string.Empty;
        }
    }
}
