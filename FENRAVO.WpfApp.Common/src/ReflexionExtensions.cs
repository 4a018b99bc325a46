/*
 * Typed shortcuts for reading custom attributes from a member or from an object's runtime type,
 * each returning null when the target is null.
 */
using System;
using System.Reflection;

namespace FENRAVO.WpfApp.Common
{
    public static class MemberInfoExtensions
    {
        public static T[] GetCustomAttributes<T>(this MemberInfo @this, bool inherited) where T : Attribute
        {
            return @this?.GetCustomAttributes(typeof (T), inherited) as T[];
        }

        public static T GetCustomAttribute<T>(this MemberInfo @this, bool inherited)  where T : Attribute
        {
            // The System.Reflection extension called here throws AmbiguousMatchException when more
            // than one matching attribute is found.
            return @this?.GetCustomAttribute(typeof (T), inherited) as T;
        }
    }

    public static class ObjectExtensions
    {
        public static T[] GetTypeCustomAttributes<T>(this object @this, bool inherited) where T : Attribute
        {
            return @this?.GetType().GetCustomAttributes<T>(inherited);
        }

        public static T GetTypeCustomAttribute<T>(this object @this, bool inherited) where T : Attribute
        {
            // GetType reads the runtime type, so for a derived instance with inherited false, only
            // attributes declared on the derived class count.
            return @this == null ? null : @this.GetType().GetCustomAttribute<T>(inherited);
        } 
    }
}
