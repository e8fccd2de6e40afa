// Stand-in for WebFormsMvp: a view names its presenter by PresenterBinding; the presenter is made with the view
// and gives the view a new model, as WebFormsMvp's presenter binder does.
using System;

namespace WebFormsMvp
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class PresenterBindingAttribute : Attribute
    {
        public PresenterBindingAttribute(Type presenterType)
        {
            PresenterType = presenterType;
        }

        public Type PresenterType { get; private set; }
    }

    public interface IView
    {
        event EventHandler Load;
    }

    public interface IView<TModel> : IView where TModel : class, new()
    {
        TModel Model { get; set; }
    }

    public interface IPresenter
    {
    }

    public abstract class Presenter<TView> : IPresenter where TView : class, IView
    {
        private readonly TView _view;

        protected Presenter(TView view)
        {
            _view = view;
            // The view's model, new, as WebFormsMvp sets it on a view of a model.
            foreach (Type type in typeof(TView).GetInterfaces())
            {
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IView<>))
                {
                    type.GetProperty("Model").SetValue(view, Activator.CreateInstance(type.GetGenericArguments()[0]), null);
                }
            }
        }

        public TView View
        {
            get { return _view; }
        }
    }

    public static class PresenterBinder
    {
        /// <summary>Makes the presenters that the view's PresenterBinding attributes name, each with the view.</summary>
        public static void Bind(IView view)
        {
            foreach (PresenterBindingAttribute binding in view.GetType().GetCustomAttributes(typeof(PresenterBindingAttribute), true))
            {
                Activator.CreateInstance(binding.PresenterType, view);
            }
        }
    }
}
