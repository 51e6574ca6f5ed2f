/*
 * Extension methods read the trademark and product name from an assembly's attributes. Each one
 * returns a non-empty string or throws ArgumentNullException, so an empty value never reaches a
 * caller.
 */
using System;
using System.Reflection;

namespace Logger.NLog
{
    internal static partial class AssemblyExtension
    {
        public static string GetTrademark(this Assembly asm)
        {
            var attribute = GetAttribute<AssemblyTrademarkAttribute>(asm);
            var trademark = attribute.Trademark;
            // An empty trademark is rejected as well as a null one, because it becomes a folder
            // name in the log path.
            if (String.IsNullOrEmpty(trademark))
                throw new ArgumentNullException("trademark");

            return trademark;
        }

        public static string GetProductName(this Assembly asm)
        {
            var attribute = GetAttribute<AssemblyProductAttribute>(asm);
            var productName = attribute.Product;
            if (String.IsNullOrEmpty(productName))
                throw new ArgumentNullException("productName");

            return productName;
        }
    }
}
