/*
 * Deep-copies object graphs by reflection. DeepCopy rejects a null root and hands the object to
 * Process with a map from originals to copies compared by reference. Because of that map, shared
 * references stay shared in the copy and cycles end. Process recurses through arrays and through
 * every instance field of classes and their base types.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityQuickSheet
{
    public class Cloner
    {
		public Cloner()
		{}
		
        public static T DeepCopy<T>(T obj) 
        {
            if (obj == null) {
                throw new System.ArgumentNullException("Object cannot be null");
            }
            
            return (T) Process(obj, new Dictionary<object, object>(ReferenceEqualityComparer.Instance));
        }
		
        /// <summary>
        /// Value types and strings are returned as they are, so fields inside a struct are not
        /// copied further. Each new array or object is put in the map before its contents are
        /// processed, which lets a self-reference resolve to the copy under construction.
        /// </summary>
        static object Process(object obj, Dictionary<object, object> copies) 
        {
            if (obj == null) {
                return null;
            }
            
            Type type = obj.GetType();
            
            if (type.IsValueType || type == typeof(string)) {
                return obj;
            }
            else if (copies.TryGetValue(obj, out object done)) {
                return done;
            }
            else if (type.IsArray) {
                Type elementType = type.GetElementType();
                var array = obj as Array;
                Array copied = Array.CreateInstance(elementType, array.Length);
                copies[obj] = copied;
                for (int i = 0; i < array.Length; i++) {
                    copied.SetValue(Process(array.GetValue(i), copies), i);
                }
                
                return System.Convert.ChangeType(copied, obj.GetType());
            }
            else if (type.IsClass) {
                // Needs a public parameterless constructor on the runtime type.
                object clone = System.Activator.CreateInstance(obj.GetType());
                copies[obj] = clone;

                // Using DeclaredOnly at each level while walking BaseType collects the private
                // fields of base classes, which one GetFields call on the derived type would miss.
                for (Type t = type; t != null; t = t.BaseType) {
                    FieldInfo[] fieldInfoArray = t.GetFields(
                        BindingFlags.Public | 
                        BindingFlags.NonPublic | 
                        BindingFlags.Instance |
                        BindingFlags.DeclaredOnly);
                    foreach (FieldInfo field in fieldInfoArray) {
                        object fieldValue = field.GetValue(obj);

                        if(fieldValue == null) {
                            field.SetValue(clone, null);
                            continue;
                        }
                    
                        field.SetValue(clone, Process(fieldValue, copies));
                    }
                }
                return clone;
            }
       
            throw new ArgumentException("Unknown type");
        }
    }
}
