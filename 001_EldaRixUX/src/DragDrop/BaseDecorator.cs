/*
 * Serves as a base for WPF decorators that wrap other decorators, letting code reach the innermost
 * wrapped element.
 */
using System.Windows.Controls;
using System.Windows;

namespace EldaRix.UX.DragDrop
{
    public abstract class BaseDecorator : Decorator
    {
        #region Constructors

        protected BaseDecorator()
        {
        }
        #endregion

        #region Utility Functions

        /// <summary>
        /// Follows the chain of nested BaseDecorator children down to the first child that is not
        /// one, which may be null.
        /// </summary>
        protected UIElement DecoratedUIElement
        {
            get
            {
                if (Child is BaseDecorator)
                {
                    return (((BaseDecorator)Child).DecoratedUIElement);
                }

                return (Child);
            }
        }

        #endregion
    }
}
