using System;
using System.ComponentModel.DataAnnotations;
using System.Reflection;

namespace SelveVik.Extensions
{
    public static class EnumExtensions
    {
        /// <summary>
        /// The member's [Display(Name)], else the member's name; null for null and for a value
        /// that is no member of its enum.
        /// </summary>
        public static string GetDisplayName(this Enum value)
        {
            var member = value == null ? null : value.GetType().GetField(value.ToString());
            if (member == null)
            {
                return null;
            }
            return member.GetCustomAttribute<DisplayAttribute>()?.GetName() ?? member.Name;
        }
    }
}
