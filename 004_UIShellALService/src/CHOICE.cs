/*
 * Base for choice types whose alternatives are public nested classes tagged with CHOICEAttribute.
 * GetFieldIndex maps an instance of an alternative to its index, and GetFieldType creates a new
 * instance from an index. Both work by reflecting over the subclass's public static members.
 */
using System;
using System.Reflection;

namespace UIShell.ALService
{
    /// <summary>
    /// CHOICE型
    /// </summary>
    public class CHOICE
    {
        /// <summary>
        /// 通过传入的数据对象，获取对应的字段索引
        /// </summary>
        /// <param name="pObject">数据对象</param>
        /// <returns>字段索引，如果没有找到返回-1</returns>
        public int GetFieldIndex(Object pObject)
        {
            int result = -1;
            MemberInfo[] members = this.GetType().GetMembers(BindingFlags.Public | BindingFlags.Static);
            for (int i = 0; i < members.Length; i++)
            {
                // Only the simple type name is compared, so any type with a matching name counts;
                // when nothing matches, -1 is returned.
                if (pObject.GetType().Name == members[i].Name)
                {
                    object[] objs = members[i].GetCustomAttributes(typeof(CHOICEAttribute), false);
                    if (objs.Length > 0)
                    {
                        CHOICEAttribute attribute = (CHOICEAttribute)objs[0];
                        result = attribute.Index;
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// 通过索引获取对应的数据对象
        /// </summary>
        /// <param name="pIndex">域索引</param>
        /// <returns>数据对象</returns>
        public object GetFieldType(int pIndex)
        {
            object result = new object();
            MemberInfo[] members = this.GetType().GetMembers(BindingFlags.Public | BindingFlags.Static);
            for (int i = 0; i < members.Length; ++i )
            {
                object[] objs = members[i].GetCustomAttributes(typeof(CHOICEAttribute), false);
                for (int j = 0; j < objs.Length; ++j )
                {
                    CHOICEAttribute attribute = (CHOICEAttribute)objs[j];
                    if (pIndex == attribute.Index)
                    {
                        // DeclaringType+Name is how reflection names a nested type. It is resolved
                        // in the calling assembly, so the alternative must live there and have a
                        // public parameterless constructor.
                        result = Assembly.GetCallingAssembly().CreateInstance(members[i].DeclaringType.FullName + "+" + members[i].Name);
                        break;
                    }
                }
            }
            // When no index matches, a plain new object is returned.
            return result;
        }
    }
}
