/*
 * Copies every public readable and writable instance property from one settings object to another
 * of the identical type. Nested XmlSerializerBase values are cloned into fresh instances, so the
 * target shares none of them with the source; ServerConfig uses this to build and refresh its
 * comparison snapshot.
 */
using System;
using System.Linq;
using System.Reflection;
using Obvilix.Console.Common;

namespace Obvilix.Server.Common
{
    public static class XmlSerializerExtensions
    {
        public static void DeepCopyFrom(this XmlSerializerBase target, XmlSerializerBase source)
        {
            // The exact runtime types must match; a derived type on either side is rejected.
            if (target.GetType() != source.GetType())
            {
                throw new System.ArgumentException(string.Format("Cannot copy type {0} from type {1}", source.GetType().Name, target.GetType().Name));
            }

            BindingFlags propertyBindings = BindingFlags.Instance | BindingFlags.Public;
            foreach (PropertyInfo property in target.GetType().GetProperties(propertyBindings))
            {
                if (property.CanRead && property.CanWrite)
                {
                    object value = property.GetValue(source, null);
                    // A null value fails this test and is copied as null.
                    if (value is XmlSerializerBase)
                    {
                        BindingFlags blitzOCtor = BindingFlags.Public | BindingFlags.Instance;
                        // The nested copy is built with the value's public parameterless
                        // constructor and then filled recursively.
                        XmlSerializerBase copyTargetSub = (XmlSerializerBase)(value.GetType().GetConstructor(blitzOCtor, Type.DefaultBinder, Type.EmptyTypes, new ParameterModifier[0]).Invoke(new object[0]));
                        XmlSerializerBase copySourceSub = (XmlSerializerBase)value;
                        copyTargetSub.DeepCopyFrom(copySourceSub);
                        property.SetValue(target, copyTargetSub, null);
                    }
                    else
                    {
                        // Other values, lists included, are assigned by reference, so collections
                        // stay shared between source and target.
                        property.SetValue(target, property.GetValue(source, null), null);
                    }
                }
            }
        }
    }
}
