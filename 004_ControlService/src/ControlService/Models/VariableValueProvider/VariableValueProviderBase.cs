/*
 * Base for the value providers: a subclass supplies VariableName and GetValue, and the base holds
 * the source object and builds the token text.
 */
using System.Threading.Tasks;

namespace ControlService.Models.VariableValueProvider
{
    public abstract class VariableValueProviderBase<T> : IVariableValueProvider
    {
        protected readonly T source;

        protected virtual string Prefix { get { return "($"; } }

        protected abstract string VariableName { get; }

        protected virtual string Suffix { get { return ")"; } }

        /// <summary>
        /// For example, VariableName SessionId gives ($SessionId). Prefix and Suffix are virtual,
        /// so a subclass can change the delimiters.
        /// </summary>
        public string Variable
        {
            get { return Prefix + this.VariableName + Suffix; }
        }

        public string GetVariable()
        {
            return Variable;
        }

        public abstract Task<string> GetValue();

        protected VariableValueProviderBase(T value)
        {
            source = value;
        }
    }
}
