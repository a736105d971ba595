/*
 * Supplies a room-scan view's status-bar controls and controller, and keeps its plot box's
 * projection in step with its own controller. Projection-changed messages reach the plot box only
 * when the base handler returns null and the sender is this view's controller. On load it builds
 * the status controls, then subscribes to the open measurement file's model changes.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using CyleNor.Core.Messaging;
using CyleNor.Application.Disto.UserInterface;
using CyleNor.Application.Common;

namespace CyleNor.Application.RoomScan.UserInterface
{
	/// <summary>
	/// This view is a base class. RoomScan specializations can 
	/// be found in CRoomScanAppView.
	/// </summary>
	public class CRoomScanAppViewND : CDistoAppViewND
	{
		/// <summary>
		/// Dispose overrides
		/// </summary>
		/// <param name="disposing"></param>
		protected override void Dispose( bool disposing )
		{
			// The components container is null when the designer created none, and is disposed
			// only on an explicit dispose.
			if( disposing && (components != null) )
			{
				components.Dispose( );
			}
			// Runs on every path so the base view always releases its own resources.
			base.Dispose( disposing );
		}

		#region Component Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent( )
		{
			this.SuspendLayout( );
			// 
			// RooScanAppView
			// 
			this.AutoScaleDimensions = new global::System.Drawing.SizeF( 6F, 13F );
			this.AutoScaleMode = global::System.Windows.Forms.AutoScaleMode.Font;
			this.Name = "RooScanAppView";
			this.Load += new global::System.EventHandler( this.OnLoad );
			this.ResumeLayout( false );
		}
		#endregion

		/// <summary>
		/// Constructor does nothing special.
		/// </summary>
		public CRoomScanAppViewND( )
			: base( )
		{
		}

		/// <summary>
		/// Returns the list of UserControls which will be attached to the main status bar of the app
		/// whenever this view is active.
		/// </summary>
		public override List<UserControl> GetAppStatusControls()
		{
			// Hands out the view's own list instance, which InitStatusControls fills during load.
			return _StatusControls;
		}

		/// <summary>
		/// Deactivates and activates a view.
		/// </summary>
		/// <param name="p_MeasurementApplicationChanged">Indicates whether the caller wants to
		/// activate a different measurement application.</param>
		public override void ActivateView( bool p_MeasurementApplicationChanged )
		{
			base.ActivateView( p_MeasurementApplicationChanged );

		}

		/// <summary>
		/// Gets the view controller. 
		/// </summary>
		/// <returns></returns>
		public override IViewController GetController( )
		{
			return _Controller;
		}

		/// <summary>
		/// Handles incoming messages to dispatch on user input changes.
		/// </summary>
		/// <param name="p_Message">Message which was sent.</param>
		/// <returns>Always null.</returns>
		public override CMessageResult OnMessage( CDispatcherMessage p_Message )
		{
			// Only messages the base view returned no result for are handled here, and the base
			// result is dropped.
			if( base.OnMessage( p_Message ) == null )
			{
				// The sender check keeps projection changes from other controllers from altering
				// this plot.
				if( p_Message is CMessageProjectionChanged && p_Message.Sender == _Controller )
				{
					CMessageProjectionChanged message = (CMessageProjectionChanged)p_Message;
					_PlotBox.Projection = message.Projection;
				}
			}
			return null;
		}

		protected override void OnLoad( object sender, global::System.EventArgs e )
		{
			InitStatusControls( );
			// With no file open at load time, no ModelChanged handler is attached.
			if( GetMainController( ).MeasurementFile != null )
			{
				GetMainController( ).MeasurementFile.ModelChanged += new global::CyleNor.GeoModel.Common.CMeasurementFile.ModelChangedHandler( OnModelChanged );
			}
		}


	}
}
