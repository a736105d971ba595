/*
 * Extends the distance-measuring main form with projection handling. OnLoad builds the status
 * panels that GetAppStatusControls returns, so a call made before loading gets whatever
 * _StatusControls held then. Dispatcher messages go to the base form first. A projection change
 * reaches the plot box only if the base returns null and the sender is this form's own controller.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

using CyleNor.Application.Disto.UserInterface;
using CyleNor.Application.Common;

using CyleNor.GeoModel.Common;
using CyleNor.Core.GeoMath;
using CyleNor.Core.Messaging;

namespace CyleNor.Application.Projector.UserInterface
{
  /// <summary>
  /// Main application form.
  /// </summary>
  public class CProjectorAppViewND : CDistoAppViewND
  {
    #region Constructor

    public CProjectorAppViewND()
    {
      InitializeComponent();
    }

    #endregion Constructor

    #region Interface ISystemController

    public override List<UserControl> GetAppStatusControls()
    {
      // Returns the field directly, so callers get the panels InitStatusControls set up.
      return _StatusControls;
    }

    #endregion Interface ISystemController

    #region Messages

    public override CMessageResult OnMessage(CDispatcherMessage p_Message)
    {
      if (base.OnMessage(p_Message) == null)
      {
        if (p_Message is CMessageProjectionChanged)
        {
          // Projection changes from other controllers are ignored.
          if (p_Message.Sender == GetController())
          {
            CMessageProjectionChanged n_Msg = (CMessageProjectionChanged)p_Message;
            _PlotBox.Projection = n_Msg.Projection;
          }
        }
      }
      // Always null, whether or not the message was handled here.
      return null;
    }


    #endregion Messages

    #region Controller callbacks

    protected override void OnLoad(object sender, EventArgs e)
    {
      InitStatusControls();
	    // With no open measurement file, this form attaches no ModelChanged handler.
	    if(GetMainController().MeasurementFile != null)
	    {
		    GetMainController().MeasurementFile.ModelChanged += OnModelChanged;
	    }
    }

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
      // The components container is created in InitializeComponent and is released only when
      // disposing is true.
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #endregion Controller callbacks

    #region Window Form Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      this.AutoScaleMode = AutoScaleMode.Font;
    }

    #endregion
  }
}
