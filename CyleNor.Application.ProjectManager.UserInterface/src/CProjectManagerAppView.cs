/*
 * Hosts the project item explorer and owns the two storage status panels that the status bar
 * shows. On Load the panels are built, and ActivateView copies the main controller's project root
 * into this view's controller, points the explorer at the observed folder and refreshes
 * everything. Dispatcher messages for localization, root folder and storage usage cause partial
 * refreshes.
 */
using System;
using System.Collections.Generic;
using CyleNor.Core.Messaging;
using CyleNor.Core.Platform;
using System.Windows.Forms;
using CyleNor.UserInterface.Common;
using CyleNor.Application.ProjectManager;
using CyleNor.Application.Common;
using CyleNor.UserInterface.Controls;
using CyleNor.Core.Imaging;
using System.Drawing;
using CyleNor.Core.Configuration;
using CyleNor.GeoModel.Persistence;
using CyleNor.Application.MainController;

namespace CyleNor.Application.ProjectManager.UserInterface
{
	public class CProjectManagerAppView : UserControl, IApplicationView, IView
	{
		#region Constants
		/// <summary>
		/// The directory of the status icons.
		/// </summary>
		private const string _StatusIconPath = "./images/app/projectmanager/state";
		#endregion

		#region Data members
		private CProjectManagerController _Controller;
		private List<UserControl> _StatusControls;
		private CPnlStatusStorageUsage m_InternalStorage;
		private CPnlStatusStorageUsage m_ExportStorage;
		private System.ComponentModel.IContainer components;
		private CPnlItemExplorer _PnlFileExplorer;
		#endregion


		#region Constructor, destructor

		/// <summary>
		/// The ItemChanged subscription has to follow InitializeComponent, because the explorer is
		/// created there.
		/// </summary>
		public CProjectManagerAppView()
		{
			// create the controller
			CreateController();

			// init the user interface
			InitializeComponent();

			// subsribe to events
			_PnlFileExplorer.ItemChanged += OnItemChanged;
		}
		#endregion

		#region Public methods

		/// <summary>
		/// This returns null until Load has run, since the list is only built in
		/// InitStatusControls.
		/// </summary>
		public List<UserControl> GetAppStatusControls()
		{
			return _StatusControls;
		}

		#endregion

		#region IApplicationView Members

		public void CreateController()
		{
			_Controller = new CProjectManagerController();	
		}

		public IViewController GetController()
		{
			return _Controller;
		}

		/// <summary>
		/// This always returns null. On a localization change the explorer is only redrawn when a
		/// folder is set, and each storage panel only when it already exists.
		/// </summary>
		public CMessageResult OnMessage(CDispatcherMessage p_Message)
		{
			if (p_Message is CMessageLocalizationChanged)
			{
                if (_PnlFileExplorer.CurrentFolder != null)
                {
                    _PnlFileExplorer.UpdateItemView();
                }

				if (m_ExportStorage != null)
				{
					m_ExportStorage.HandleLocalizationChanged();
				}

				if (m_InternalStorage != null)
				{
					m_InternalStorage.HandleLocalizationChanged();
				}
			}
			// CONTRACT: this view receives this message after activation (before the MADE status control receives it) so the
			// status bar will also be refreshed if the measurement application changes
			else if (p_Message is CMessageRootFolderChanged || p_Message is CMessageStorageUsageChanged)
			{
				UpdateStatusBar();
			}

			return null;
		}

		/// <summary>
		/// RootFolder is assigned before ObservedFolder is read, so the explorer gets the folder
		/// for the current root.
		/// </summary>
		public void ActivateView(bool p_MeasurementApplicationChanged)
		{
			// use the actual setting
			_Controller.RootFolder = GetMainController().ProjectRootFolder;
			_PnlFileExplorer.CurrentFolder = _Controller.ObservedFolder;

			
			// refresh the view. Must be done before deactivation!!
			_Controller.Activate(p_MeasurementApplicationChanged);
			_PnlFileExplorer.UpdateItemView();
	

			UpdateStatusBar();

			Visible = true;
		}

		public void DeactivateView()
		{
			Visible = false;
		}

		#endregion

		#region Private methods
		/// <summary>
		/// Each panel gets its icons in the order error, low, mid, high, which matches the index
		/// ranges in CPnlStatusStorageUsage. The list holds the internal panel first, then the
		/// export panel.
		/// </summary>
		private void InitStatusControls()
		{
			_StatusControls = new List<UserControl>();

			Image[] l_StatusIconsStorage;

			// init storage usage controls
			l_StatusIconsStorage = new Image[]
						{
							CImageLoader.Load(_StatusIconPath, "memin_x.png"),
							CImageLoader.Load(_StatusIconPath, "memin2.png"),
							CImageLoader.Load(_StatusIconPath, "memin7.png"),
							CImageLoader.Load(_StatusIconPath, "memin11.png") 
						};
			m_InternalStorage = new CPnlStatusStorageUsage();
			m_InternalStorage.StatusIcons = l_StatusIconsStorage;
			_StatusControls.Add(m_InternalStorage);

			l_StatusIconsStorage = new Image[]
						{
							CImageLoader.Load(_StatusIconPath, "memex_x.png"),
							CImageLoader.Load(_StatusIconPath, "memex2.png"),
							CImageLoader.Load(_StatusIconPath, "memex7.png"),
							CImageLoader.Load(_StatusIconPath, "memex11.png") 
						};
			m_ExportStorage = new CPnlStatusStorageUsage();
			m_ExportStorage.StatusIcons = l_StatusIconsStorage;
			_StatusControls.Add(m_ExportStorage);

			// The constructor creates the controller, so this check passes whenever Load follows
			// normal construction.
			if (_Controller != null)
			{
				UpdateStatusBar();
			}
		}

		/// <summary>
		/// Both values are queried fresh from the platform on every call. For the shared folder, -2
		/// hides the panel, while other negative values show the Error icon on a visible panel.
		/// </summary>
		private void UpdateStatusBar()
		{
			// set the usage value for the internal storage
			if (m_InternalStorage != null)
			{
				m_InternalStorage.UsageValue = CConfiguration.Instance.Platform.GetProjectFolderUse();
			}

			// set the usage value for the export storage
			if (m_ExportStorage != null)
			{
				int l_UsageValue = CConfiguration.Instance.Platform.GetSharedFolderUse();
				m_ExportStorage.UsageValue = l_UsageValue;
				m_ExportStorage.Visible = !(l_UsageValue == -2);	// -2 indicates that the drive is not available	
			}
		}

		/// <summary>
		/// The parent must implement IView and return a CMainController, or the casts throw.
		/// </summary>
		private CMainController GetMainController()
		{
			return (CMainController)((IView)Parent).GetController();

		}
		#endregion

		#region UI events

		/// <summary>
		/// The status panels do not exist before this runs, which is why UpdateStatusBar checks
		/// them for null.
		/// </summary>
		private void OnLoad(object sender, EventArgs e)
		{
			// init status icons
			InitStatusControls();

			// init colors
			if (CConfiguration.Instance != null)
			{
				this.BackColor = CConfiguration.Instance.GetColor(CColorID.Selection_Background);
				_PnlFileExplorer.ActiveItemBackColor = CConfiguration.Instance.GetColor(CColorID.Selection_Active);
			}
		}
		/// <summary>
		/// Every item change in the explorer makes the controller recompute its tool state.
		/// </summary>
		private void OnItemChanged(object sender, EventArgs e)
		{
			((CProjectManagerController)GetController()).UpdateToolState();
		}
		#endregion

		#region Windows Forms Designer generated code

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this._PnlFileExplorer = new CyleNor.UserInterface.Controls.CPnlItemExplorer();
			this.SuspendLayout();
			// 
			// _PnlFileExplorer
			// 
			this._PnlFileExplorer.Dock = System.Windows.Forms.DockStyle.Fill;
			this._PnlFileExplorer.Location = new System.Drawing.Point(0, 0);
			this._PnlFileExplorer.Name = "_PnlFileExplorer";
			this._PnlFileExplorer.CurrentFolder = null;
			this._PnlFileExplorer.Size = new System.Drawing.Size(388, 366);
			this._PnlFileExplorer.TabIndex = 0;
			// 
			// CProjectManagerAppView
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.Controls.Add(this._PnlFileExplorer);
			this.Name = "CFileManagerAppView";
			this.Size = new System.Drawing.Size(388, 366);
			this.Load += new System.EventHandler(this.OnLoad);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
