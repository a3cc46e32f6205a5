/*
 * Looks up, among candidate methods, one whose signature has the same shape as a given method's.
 */
using System.Linq;
using System.Reflection;

namespace PolicingRedefined.Engine.Utility.Extensions
{
    internal static class MethodExtensions
    {
        #region Method Matching
        /// <summary>
        /// Returns the first candidate whose return type and every parameter type equal the
        /// target's, position by position. Method and parameter names are not compared, and null
        /// means no match or an empty array. E.g. for int F(string, int), int G(string, int)
        /// matches, while int H(int, string) fails at index 0.
        /// </summary>
        internal static MethodInfo GetMethodMatchingSignatureOf(this MethodInfo[] methods, MethodInfo methodInfo)
        {
            if (methods.Length == 0)
            {
                return null;
            }

            MethodInfo result = null;
            var methodInfoParameters = methodInfo.GetParameters().ToArray();

            foreach (var method in methods)
            {
                if (method.ReturnParameter?.ParameterType != methodInfo.ReturnParameter?.ParameterType)
                {
                    continue;
                }

                var methodParameters = method.GetParameters();
                if (methodParameters.Length != methodInfoParameters.Length)
                {
                    continue;
                }

                var invalid = methodParameters
                    .Where((t, i) => t.ParameterType != methodInfoParameters[i].ParameterType)
                    .Any();

                if (!invalid)
                {
                    result = method;
                    break;
                }
            }

            return result;
        }
        #endregion
    }
}
