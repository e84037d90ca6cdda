/*
 * Attribute holding the short index that CHOICE uses to map alternatives to and from numbers.
 */
using System;

namespace UIShell.ALService
{
    /// <summary>
    /// CHOICE域属性
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum | AttributeTargets.Field)]
    public class CHOICEAttribute : Attribute
    {
        public readonly short Index;

        public CHOICEAttribute(short pIndex)
        {
            this.Index = pIndex;
        }
    }
}
