using System;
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
            
            return (T) Process(obj);
        }
		
        static object Process(object obj) 
        {
            if (obj == null) {
                return null;
            }
            
            Type type = obj.GetType();
            
            if (type.IsValueType || type == typeof(string)) {
                return obj;
            }
            else if (type.IsArray) {
                Type elementType = type.GetElementType();
                var array = obj as Array;
                Array copied = Array.CreateInstance(elementType, array.Length);
                for (int i = 0; i < array.Length; i++) {
                    copied.SetValue(Process(array.GetValue(i)), i);
                }
                
                return System.Convert.ChangeType(copied, obj.GetType());
            }
            else if (type.IsClass) {
                object clone = System.Activator.CreateInstance(obj.GetType());

				FieldInfo[] fieldInfoArray = type.GetFields(
				    BindingFlags.Public | 
				    BindingFlags.NonPublic | 
				    BindingFlags.Instance);
                foreach (FieldInfo field in fieldInfoArray) {
                    object fieldValue = field.GetValue(obj);

                    if(fieldValue == null) {
                        continue;
                    }
                    
                    field.SetValue(clone, Process(fieldValue));
                }
                return clone;
            }
       
            throw new ArgumentException("Unknown type");
        }
    }
}
