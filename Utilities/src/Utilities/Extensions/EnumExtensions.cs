/*
 * Extension that reads the Description attribute of an enum value, so
 * BytesConverter.Einheit.KILOBYTES gives "KB".
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace Utilities.Extensions
{
    public static class EnumExtensions
    {
        /// <summary>
        ///     gets the description attribute of an enum
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="e"></param>
        /// <returns></returns>
        public static string GetDescription<T>(this T e) where T : IConvertible
        {
            // Non-enum values, values matching no member and members without the attribute all
            // give an empty string.
            if (e is Enum)
            {
                Type type = e.GetType();
                // Each defined value is compared in its Int32 form to find the member name, and
                // that member's reflected info supplies the attribute.
                foreach (int val in Enum.GetValues(type))
                {
                    if (val == e.ToInt32(CultureInfo.InvariantCulture))
                    {
                        var memInfo = type.GetMember(type.GetEnumName(val));

                        if (
                            memInfo[0].GetCustomAttributes(typeof (DescriptionAttribute), false).FirstOrDefault() is
                                DescriptionAttribute descriptionAttribute)
                        {
                            return descriptionAttribute.Description;
                        }
                    }
                }
            }

            return string.Empty;
        }
    }
}
