/*
 * Design-time support for EkUDFList. It offers a "Functions ..." verb that opens one editor form
 * per list, or activates the form that is already open. On initialization it looks up designer
 * services and subscribes to those that exist. On disposal, unless the host is loading, it
 * detaches every EkBaseReport from this list and destroys each function through the host. It then
 * unsubscribes from the services.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using EkFuncListForm;

namespace BeldeDex
{
	#region class EkUDFListDesigner : ComponentDesigner
	public class EkUDFListDesigner : System.ComponentModel.Design.ComponentDesigner
	{
		/// <summary>
		/// Built on the first read of Verbs and reused afterwards.
		/// </summary>
		internal DesignerVerbCollection actions;
		public IComponentChangeService changeService;
		public IDesignerEventService eventService;
		public IDesignerHost host;
		public IDesignerOptionService optionService;
		public IEventBindingService eventBindingService;
		public IReferenceService referenceService;
		public ISelectionService selectionService;

		#region public void ChangeFunctions(object sender, EventArgs e)
		/// <summary>
		/// ShadowProperties["Functions"] yields the list's Functions collection, whose back-pointer
		/// leads to the list itself.
		/// </summary>
		public void ChangeFunctions(object sender, EventArgs e)
		{
			EkUDFList ekUDFList = (ShadowProperties["Functions"] as EkUDFCollection).EkUDFList;
			if (ekUDFList.DesignerForm != null)
				ekUDFList.DesignerForm.Activate();
			else
			{
				FunctionsForm form = new EkFuncListForm.FunctionsForm();
				form.ParentComponent = ekUDFList;
				(form.ParentComponent as EkUDFList).DesignerForm = form;
				form.OwnerDesigner = this;
				// The window title is built from the component's ToString result.
				form.Text = form.ParentComponent.ToString() + " Functions";
				form.Show();
			}
		}
		#endregion public void ChangeFunctions(object sender, EventArgs e)

		#region [Browsable(false)] public override DesignerVerbCollection Verbs { get; }
		[Browsable(false)]
		public override DesignerVerbCollection Verbs
		{
			get
			{
				if (actions == null)
				{
					actions = new DesignerVerbCollection();
					actions.Add(new DesignerVerb("Functions ...", new EventHandler(ChangeFunctions)));
				}
				return actions;
			}
		}
		#endregion [Browsable(false)] public override DesignerVerbCollection Verbs { get; }
	
		#region internal void eventService_ActiveDesignerChanged(object sender, ActiveDesignerEventArgs e)
		internal void eventService_ActiveDesignerChanged(object sender, ActiveDesignerEventArgs e)
		{
			if (e.NewDesigner == null)
				return;
		}
		#endregion internal void eventService_ActiveDesignerChanged(object sender, ActiveDesignerEventArgs e)
	
		#region internal void ChangeService_ComponentChanged(object sender, ComponentChangedEventArgs e)
		internal void ChangeService_ComponentChanged(object sender, ComponentChangedEventArgs e)
		{
		}
		#endregion internal void ChangeService_ComponentChanged(object sender, ComponentChangedEventArgs e)

		#region internal void ChangeService_ComponentAdded(object sender, ComponentEventArgs e)
		internal void ChangeService_ComponentAdded(object sender, ComponentEventArgs e)
		{
		}
		#endregion internal void ChangeService_ComponentAdded(object sender, ComponentEventArgs e)

		#region internal void ChangeService_ComponentRemoved(object sender, ComponentEventArgs e)
		internal void ChangeService_ComponentRemoved(object sender, ComponentEventArgs e)
		{
		}
		#endregion internal void ChangeService_ComponentRemoved(object sender, ComponentEventArgs e)

		#region internal void ChangeService_ComponentRemoving(object sender, ComponentEventArgs e)
		internal void ChangeService_ComponentRemoving(object sender, ComponentEventArgs e)
		{
		}
		#endregion internal void ChangeService_ComponentRemoving(object sender, ComponentEventArgs e)

		#region internal void selectionService_SelectionChanged(object sender, EventArgs e)
		internal void selectionService_SelectionChanged(object sender, EventArgs e)
		{
		}
		#endregion internal void selectionService_SelectionChanged(object sender, EventArgs e)

		#region internal void InitializeServices()
		/// <summary>
		/// A service may be absent, so a handler is attached only when its service was found. The
		/// host and reference service are kept for Dispose and ClearEkRtfReferences.
		/// </summary>
		internal void InitializeServices()
		{
			changeService = (IComponentChangeService)this.GetService(typeof(IComponentChangeService));
			if (changeService != null)
			{
				changeService.ComponentChanged += new ComponentChangedEventHandler(ChangeService_ComponentChanged);
				changeService.ComponentAdded += new ComponentEventHandler(ChangeService_ComponentAdded);
				changeService.ComponentRemoved += new ComponentEventHandler(ChangeService_ComponentRemoved);
				changeService.ComponentRemoving += new ComponentEventHandler(ChangeService_ComponentRemoving);
			}

			selectionService = (ISelectionService)this.GetService(typeof(ISelectionService));
			if (selectionService != null)
			{
				selectionService.SelectionChanged += new EventHandler(selectionService_SelectionChanged);
			}

			eventService = (IDesignerEventService)this.GetService(typeof(IDesignerEventService));
			if (eventService != null)
			{
				eventService.ActiveDesignerChanged += new ActiveDesignerEventHandler(eventService_ActiveDesignerChanged);
			}

			host = (IDesignerHost)this.GetService(typeof(IDesignerHost));

			optionService = (IDesignerOptionService)this.GetService(typeof(IDesignerOptionService));

			eventBindingService = (IEventBindingService)(this.GetService(typeof(IEventBindingService)));

			referenceService = (IReferenceService)this.GetService(typeof(IReferenceService));
		}
		#endregion internal void InitializeServices()

		#region protected override void Dispose(bool disposing)
		protected override void Dispose(bool disposing)
		{
			if (disposing == true)
			{
				// Skipped while the host is loading, so reloading a document neither strips report
				// links nor destroys functions.
				if (!host.Loading)
					ClearEkRtfReferences();

				if (changeService != null)
				{
					// Removing through a new delegate instance works because delegates compare
					// equal when their target and method match.
					changeService.ComponentChanged -= new ComponentChangedEventHandler(ChangeService_ComponentChanged);
					changeService.ComponentAdded -= new ComponentEventHandler(ChangeService_ComponentAdded);
					changeService.ComponentRemoved -= new ComponentEventHandler(ChangeService_ComponentRemoved);
					changeService.ComponentRemoving -= new ComponentEventHandler(ChangeService_ComponentRemoving);
				}

				if (eventService != null)
				{
					eventService.ActiveDesignerChanged -= new ActiveDesignerEventHandler(eventService_ActiveDesignerChanged);
				}

				if (selectionService != null)
				{
					selectionService.SelectionChanged -= new EventHandler(selectionService_SelectionChanged);
				}
			}
			base.Dispose(disposing);
		}
		#endregion protected override void Dispose(bool disposing)

		#region public override void Initialize(IComponent component)
		public override void Initialize(System.ComponentModel.IComponent component)
		{
			// Base initialization runs first so that GetService can resolve through the
			// component's site.
			base.Initialize (component);
			InitializeServices();
		}
		#endregion public override void Initialize(IComponent component)
	
		#region internal void ClearEkRtfReferences()
		/// <summary>
		/// Does nothing if the reference service was not found during initialization.
		/// </summary>
		internal void ClearEkRtfReferences()
		{
			if (referenceService == null)
				return;

			EkUDFCollection Collection = ShadowProperties["Functions"] as EkUDFCollection;
			EkUDFList ekUDFList = Collection.EkUDFList;

			// Returns every EkBaseReport the reference service knows of in the design surface.
			object[] references =  referenceService.GetReferences(typeof(AldaTec.EkBaseReport));
			int i;
			for (i = 0; i < (references != null ? references.Length : 0); i++)
			{
				// Any report still pointing at this list is unhooked, so it does not keep a
				// reference to the list being removed.
				if (object.Equals((references[i] as AldaTec.EkBaseReport).UDFList, ekUDFList))
					(references[i] as AldaTec.EkBaseReport).UDFList = null;
			}
			// Each function is removed through the designer host, which destroys it as a
			// designer-managed component.
			for (i = 0; i < Collection.Count; i++)
				host.DestroyComponent(Collection[i]);
		}
		#endregion internal void ClearEkRtfReferences()
	}
	#endregion class EkUDFListDesigner : ComponentDesigner
}
