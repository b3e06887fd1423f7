using System.Collections.Generic;
using Android.App;
using Android.Content;

namespace Cyvetix.Folio.Api
{
	// The screen of a module. The app builds one through its module definition (CreateFromModule), which
	// starts the screen's activity with the module's id in the "module-id" extra; the activity that
	// Android creates by the parameterless constructor finds its module from that extra.
	public abstract class ModuleViewController : Activity
	{
		private Module _module;
		private Activity _parent;

		protected bool _itemsLoaded;

		public ModuleViewController()
		{
		}

		public ModuleViewController(Module module)
		{
			_module = module;
		}

		public Module Module
		{
			get
			{
				if (_module == null && Intent != null)
				{
					_module = AppManager.Content.Shell.GetModule(Intent.GetStringExtra("module-id"));
				}
				return _module;
			}
		}

		public string ModuleTitle
		{
			get { return Module != null ? Module.Title : null; }
		}

		public abstract void OnLoadItems();

		public abstract void OnUnloadItems();

		public abstract void OnUpdateTitle();

		public abstract void OnPushItem(object navContext, int itemIndex, bool animate);

		public List<T> GetModuleData<T>()
		{
			return Module.GetTypedItems2<T>();
		}

		protected override void OnResume()
		{
			base.OnResume();

			if (!_itemsLoaded)
			{
				_itemsLoaded = true;
				OnLoadItems();
			}
		}

		public static ModuleViewController CreateFromModule(Activity activity, Module module)
		{
			ModuleViewController controller = AppManager.Modules.Find(module.Type).LoadViewController(module);
			controller._parent = activity;
			return controller;
		}

		public void PushActivity()
		{
			_parent.StartActivity(CreateIntent(_parent));
		}

		public void PushActivityForResult(Activity activity, int requestCode)
		{
			activity.StartActivityForResult(CreateIntent(activity), requestCode);
		}

		private Intent CreateIntent(Context context)
		{
			Intent intent = new Intent(context, GetType());
			intent.PutExtra("module-id", Module.Id);
			return intent;
		}
	}
}
