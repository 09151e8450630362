/*
 * Reflection helpers that copy, read and set public properties by name. When a property is
 * missing, they throw PropertyNotFoundException carrying the requested name.
 */
using System;
using System.Linq;
using System.Reflection;


namespace Infrastructure.Core.Helpers
{
    public class PropertyNotFoundException : Exception
    {
        public string PropertyName { get; set; }

    }

    public class PropertiesHelper
    {        
        public static void ClonePropertiesFrom<T>(T source, T target)
        {
            // Uses the properties of the declared T, not the runtime type. Values are copied
            // shallowly, so reference-typed values end up shared.
            var propertiesInfo = typeof(T).GetProperties().Where(x => x.CanRead && x.CanWrite).ToList();

            foreach (var info in propertiesInfo)
            {
             
                info.SetValue(target, info.GetValue(source), null);
            }
        }

        public static object FindPropertyValue(string propertyName, object instance)
        {                       
            // A dotted path such as "Address.City" is resolved one segment at a time against each
            // value's runtime type.
            var propertiesNames = propertyName.Split('.');

            var currentInstance = instance;

            foreach (var property in propertiesNames)
            {
                var propertyInfo = currentInstance.GetType().GetProperty(property);
                if (propertyInfo == null)
                {
                    // Reports the full path, not the segment that failed.
                    throw new PropertyNotFoundException { PropertyName = propertyName };
                }

                currentInstance = propertyInfo.GetValue(currentInstance);
                if (currentInstance == null)
                {
                    // A null value along the path ends the walk and returns null instead of
                    // throwing.
                    return null;
                }
            }

            return currentInstance;
        }

        public static void SetPropertyValue(string propertyName, object instance, object value)
        {
            // Takes a single property name; dotted paths are not followed here.
            var propertyInfo = instance.GetType().GetProperty(propertyName);
            if (propertyInfo == null)
            {
                throw new PropertyNotFoundException { PropertyName = propertyName };
            }

            propertyInfo.SetValue(instance, value);
        }
    }
}
