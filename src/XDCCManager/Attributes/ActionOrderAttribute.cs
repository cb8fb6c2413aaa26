using System;
using System.Linq;
using XDCCManager.Model.Actions;

namespace XDCCManager.Attributes {
    /// <summary>
    /// Names the action type that must follow this one within a group; a null next type places the
    /// action at the end.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
    class ActionOrderAttribute : Attribute {

        public ActionOrderAttribute(Type next) {
            // Only IAction types may be chained; GetInterfaces also lists interfaces inherited
            // from base types.
            if (next != null && !next.GetInterfaces().Contains(typeof(IAction))) {
                throw new ArgumentException("Type must represent a " + typeof(IAction).FullName + ".", "next");
            }

            Next = next;
        }

        public Type Next { get; private set; }

        /// <summary>
        /// The action's type must carry this attribute, otherwise indexing the empty attribute
        /// array throws.
        /// </summary>
        public static int ComputeInsertIndex(ActionGroup group, IAction action) {
            ActionOrderAttribute orderAttribute = action.GetType().GetCustomAttributes(typeof(ActionOrderAttribute), false)[0] as ActionOrderAttribute;

            return orderAttribute.ComputeInsertIndex(group, action.GetType(), null);
        }

        /// <summary>
        /// Recurses down the Next chain to the type whose Next is null, which starts at
        /// Actions.Count. On the way back, each level that follows the inserted action's type steps
        /// the index back over the trailing actions of its own type, so the action lands after the
        /// actions of its own type and before those that must follow it. With DeleteAction, whose
        /// Next is null, the result is always Actions.Count.
        /// </summary>
        private int ComputeInsertIndex(ActionGroup group, Type currentType, Type actionType) {
            int index = 0;

            if (this.Next == null) {
                index = group.Actions.Count;
            }
            else {
                ActionOrderAttribute orderAttribute = this.Next.GetCustomAttributes(typeof(ActionOrderAttribute), false)[0] as ActionOrderAttribute;
                index = orderAttribute.ComputeInsertIndex(group, this.Next, currentType);
            }

            if (actionType != null) {
                while (index > 0 && currentType.IsInstanceOfType(group.Actions[index - 1])) {
                    --index;
                }
            }

            return index;
        }
        
    }
}
