// Stand-in for DNN's Mvp base (DotNetNuke.Web.Mvp): a module view is a module control that has its presenters made
// when it initialises; the presenter reads the module's context there and runs its OnInit, and its OnLoad when the
// view loads.
using System;
using DotNetNuke.Entities.Modules;
using WebFormsMvp;

namespace DotNetNuke.Web.Mvp
{
    public interface IModuleViewBase : IView
    {
        event EventHandler Initialize;

        ModuleInstanceContext ModuleContext { get; }
    }

    public interface IModuleView<TModel> : IModuleViewBase, IView<TModel> where TModel : class, new()
    {
    }

    public abstract class ModuleViewBase : PortalModuleBase, IModuleViewBase
    {
        public event EventHandler Initialize;

        protected override void OnInit(EventArgs e)
        {
            PresenterBinder.Bind(this);
            if (Initialize != null)
            {
                Initialize(this, e);
            }
            base.OnInit(e);
        }
    }

    public abstract class ModuleView<TModel> : ModuleViewBase, IModuleView<TModel> where TModel : class, new()
    {
        public TModel Model { get; set; }
    }

    public abstract class ModulePresenter<TView, TModel> : Presenter<TView>
        where TView : class, IModuleView<TModel>
        where TModel : class, new()
    {
        protected ModulePresenter(TView view)
            : base(view)
        {
            view.Initialize += delegate
            {
                ModuleContext = view.ModuleContext;
                OnInit();
            };
            view.Load += delegate { OnLoad(); };
        }

        public ModuleInstanceContext ModuleContext { get; private set; }

        public int ModuleId
        {
            get { return ModuleContext.ModuleId; }
        }

        protected virtual void OnInit()
        {
        }

        protected virtual void OnLoad()
        {
        }
    }
}
