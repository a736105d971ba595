/*
 * Shows an on-screen keyboard popup whose text box is filled by clicks on a keyboard picture. A
 * mouse press is hit-tested in pixel coordinates against _KeyboardTable-style row and key
 * descriptions, turned into a character according to the shift and caps lock toggle fields, and
 * typed into the focused text box with SendKeys. The keyboard picture is rebuilt from an "up"
 * bitmap, with regions copied from a "down" bitmap for pressed and toggled keys. OK, cancel and
 * the Enter key all end in CheckAndEndEditor, which runs the optional validator and then either
 * shows the invalid-input panel or invokes the callback, after which the caller reads UserInput
 * and IsValid.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using CyleNor.Core.Configuration;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Core.Imaging;
using CyleNor.Core.Messaging;
using log4net;

namespace CyleNor.UserInterface.Controls
{
	/// <summary>
	/// Textdata input vom Display
	/// </summary>
	public class CPnlDataTextKeyboard : UserControl
	{
		/// <summary>
		/// Ids handed to the button bar; OnButtonClick compares the clicked button's Name with
		/// _BtnIdOk, so every other button, cancel included, ends the editor as cancelled.
		/// </summary>
		private const string _BtnIdOk = "popups.button.ok";	// id for ok button
		private const string _BtnIdCancel = "popups.button.cancel";	// id for cancel button

		/// <summary>
		/// Set right before the callback is invoked; true when the editor was ended through cancel,
		/// and read by IsValid.
		/// </summary>
		private bool _Cancelled;
		private EventHandler _Callback;
		private IValidator _Validator;

		/// <summary>
		/// Base keyboard picture; _KeyboardDown has the same layout, so any key rectangle can be
		/// copied from it at identical source and target coordinates. Both bitmaps are owned here
		/// and released in Dispose.
		/// </summary>
		private Image _KeyboardUp;
		private Image _KeyboardDown;
		/// <summary>
		/// Shift acts once: a shift key toggles it and any character key clears it. Caps lock
		/// toggles and stays until pressed again.
		/// </summary>
		private bool _ShiftPressed = false;
		private bool _CapsLockPressed = false;

		private ILog _Logger;

		private IContainer components;
		private Label _LblDescription;
		private TextBox _TxtUserInput;
		private PictureBox _KeyboardImage;
		private CPnlPopupButtonBar _BtnBar;
		private CPnlInputNotValid _PnlInputNotValid;

		#region properties

		public string UserInput
		{
			get
			{
				return _TxtUserInput.Text;
			}
			// Focus comes first so later SendKeys input lands in this box; the caret is then put
			// at the end so typed keys append.
			set
			{
				_TxtUserInput.Text = value;
				_TxtUserInput.Focus();
				_TxtUserInput.SelectionStart = _TxtUserInput.Text.Length;
				_TxtUserInput.SelectionLength = 0;
			}
		}

		public string Description
		{
			get
			{
				return _LblDescription.Text;
			}
			set
			{
				_LblDescription.Text = value;
			}
		}

		public bool IsValid
		{
			get
			{
				// ValidateUserInput always returns true, so this depends only on whether the
				// editor was cancelled.
				return ((!_Cancelled) && (ValidateUserInput()));
			}
		}
		#endregion

		#region structs and keyboard tables

		/// <summary>
		/// One key of a row: a horizontal hit range from XStart with Width pixels, the unshifted
		/// Key, the shifted ShiftKey, and Caps marking keys that caps lock affects.
		/// </summary>
		private class KeyDescription
		{
			private int _XStart;
			private int _Width;
			private string _Key;
			private string _ShiftKey;
			private bool _Caps;

			public KeyDescription(int p_XStart, int p_Width, string p_Key, string p_ShiftKey, bool p_Caps)
			{
				_XStart = p_XStart;
				_Width = p_Width;
				_Key = p_Key;
				_ShiftKey = p_ShiftKey;
				_Caps = p_Caps;
			}

			public int XStart
			{
				get
				{
					return _XStart;
				}
			}

			public int Width
			{
				get
				{
					return _Width;
				}
			}

			public string Key
			{
				get
				{
					return _Key;
				}
			}

			public string ShiftKey
			{
				get
				{
					return _ShiftKey;
				}
			}

			public bool Caps
			{
				get
				{
					return _Caps;
				}
			}
		}

		/// <summary>
		/// One keyboard row: a vertical band from YStart with Height pixels, holding its keys in
		/// left-to-right order.
		/// </summary>
		private class KeyLineDescription
		{
			private int _YStart;
			private int _Height;
			private KeyDescription[] _Line;

			public KeyLineDescription(int p_YStart, int p_Height, KeyDescription[] p_Line)
			{
				_YStart = p_YStart;
				_Height = p_Height;
				_Line = p_Line;
			}

			public int YStart
			{
				get
				{
					return _YStart;
				}
			}

			public int Height
			{
				get
				{
					return _Height;
				}
			}

			public KeyDescription[] Line
			{
				get
				{
					return _Line;
				}
			}
		}

		/// <summary>
		/// Pixel layout of the keyboard picture in five 53-pixel rows at y 0, 53, 106, 159 and 212,
		/// hit-tested with half-open ranges. Example: a press at x 60, y 70 falls in the row at 53
		/// and in the q key's range 26 to 79. Points in gaps, such as x below 26 on the second row,
		/// match no key. Special keys carry their sentinel name as both Key and ShiftKey, and both
		/// SHIFT entries toggle the same state.
		/// </summary>
		private readonly KeyLineDescription[] _KeyTable = 
			{
				new KeyLineDescription(0, 53,
					new KeyDescription[] 
						{
							new KeyDescription(0, 53,"1","!", false),
							new KeyDescription(53, 53,"2","@", false),
							new KeyDescription(106, 53,"3","#", false),
							new KeyDescription(159, 53,"4","$", false),
							new KeyDescription(212, 53,"5","%", false),
							new KeyDescription(265, 53,"6","^", false),
							new KeyDescription(318, 53,"7","&", false),
							new KeyDescription(371, 53,"8","*", false),
							new KeyDescription(424, 53,"9","(", false),
							new KeyDescription(477, 53,"0",")", false),
							new KeyDescription(530, 53,"-","_", false),
							new KeyDescription(583, 53,"=","+", false),
							new KeyDescription(636, 76,BACKKEY,BACKKEY, false)
						}),
				new KeyLineDescription(53, 53,
					new KeyDescription[] 
						{
							new KeyDescription(26, 53,"q","Q", true),
							new KeyDescription(79, 53,"w","W", true),
							new KeyDescription(132, 53,"e","E", true),
							new KeyDescription(185, 53,"r","R", true),
							new KeyDescription(238, 53,"t","T", true),
							new KeyDescription(291, 53,"y","Y", true),
							new KeyDescription(344, 53,"u","U", true),
							new KeyDescription(397, 53,"i","I", true),
							new KeyDescription(450, 53,"o","O", true),
							new KeyDescription(503, 53,"p","P", true),
						}),

				new KeyLineDescription(106, 53,
					new KeyDescription[] 
						{
							new KeyDescription(0, 53,CAPSKEY,CAPSKEY, false),
							new KeyDescription(53, 53,"a","A", true),
							new KeyDescription(106, 53,"s","S", true),
							new KeyDescription(159, 53,"d","D", true),
							new KeyDescription(212, 53,"f","F", true),
							new KeyDescription(265, 53,"g","G", true),
							new KeyDescription(318, 53,"h","H", true),
							new KeyDescription(371, 53,"j","J", true),
							new KeyDescription(424, 53,"k","K", true),
							new KeyDescription(477, 53,"l","L", true),
							new KeyDescription(530, 53,";",":", false)
						}),

				new KeyLineDescription(159, 53,
					new KeyDescription[] 
						{
							new KeyDescription(0, 79,SHIFTKEY,SHIFTKEY, false),
							new KeyDescription(79, 53,"z","Z", true),
							new KeyDescription(132, 53,"x","X", true),
							new KeyDescription(185, 53,"c","C", true),
							new KeyDescription(238, 53,"v","V", true),
							new KeyDescription(291, 53,"b","B", true),
							new KeyDescription(344, 53,"n","N", true),
							new KeyDescription(397, 53,"m","M", true),
							new KeyDescription(450, 53,",","<", false),
							new KeyDescription(503, 53,".",">", false),
							new KeyDescription(556, 53,"/","?", false),
							new KeyDescription(609, 103,SHIFTKEY,SHIFTKEY ,false)
						}),
				new KeyLineDescription(212, 53,
					new KeyDescription[] 
						{
							new KeyDescription(159, 368," "," ", false)
						}),
			};

		/// <summary>
		/// These rectangles must match the two SHIFT entries and the CAPSLOCK entry of the key
		/// table, because DrawKeyboardWithPresssedShiftAndCaps paints exactly these areas as
		/// pressed.
		/// </summary>
		private Rectangle[] _ShiftRectangles = { new Rectangle(0, 159, 79, 53) , new Rectangle(609, 159, 103, 53) };
		private Rectangle _CapsLockRectangle = new Rectangle(0, 106, 53, 53);

		/// <summary>
		/// Sentinel key names, compared in _KeyboardImage_MouseDown before any key is turned into a
		/// character.
		/// </summary>
		private const string SHIFTKEY = "SHIFT";
		private const string CAPSKEY = "CAPSLOCK";
		private const string ENTERKEY = "ENTER";
		private const string BACKKEY = "BACKSPACE";

		#endregion

		#region constructor
		
		/// <summary>
		/// ctor for the alpha numeric input control
		/// </summary>
		/// <param name="p_Callback">Event that is called when value has been checked</param>
		/// <param name="p_Validator">Validator return true if p_Validator == null</param>
        public CPnlDataTextKeyboard(EventHandler p_Callback, IValidator p_Validator)
		{
			_Logger = LogManager.GetLogger(EPackages.Application.ToString());

			// InitializeComponent must run first: the image loading, the first draw and the setup
			// below all use the controls it creates.
			InitializeComponent();
			_KeyboardUp = CImageLoader.Load("./images/popup/data/KeyboardUp.png");
			_KeyboardDown = CImageLoader.Load("./images/popup/data/KeyboardDown.png");

			// Both toggles are still false here, so this shows the plain up picture.
			DrawKeyboardWithPresssedShiftAndCaps();
			
			_Validator = p_Validator;

			//setup font and size for dyn elements
			_LblDescription.Font = new Font(CConfiguration.Instance.SystemSettings.FontFamily, 15.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			// Replaces the designer fonts with the configured font family at the same size.
			_TxtUserInput.Font = new Font(CConfiguration.Instance.SystemSettings.FontFamily, 15.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));

			_PnlInputNotValid.Visible = false;
			// The invalid-input panel's button returns the user to the keyboard.
			_PnlInputNotValid.ButtonClick += new EventHandler(OnButtonWrongInputClick);

			BackColor = CConfiguration.Instance.GetColor(CColorID.PopupBackground);

			_BtnBar.SetButtons(new string[] { _BtnIdOk, _BtnIdCancel });
			_BtnBar.ButtonClick += new EventHandler(OnButtonClick);
			_Callback = p_Callback;

			// Get focus
			_TxtUserInput.Focus();
			_TxtUserInput.SelectionStart = _TxtUserInput.Text.Length;
			_TxtUserInput.SelectionLength = 0;
		}

		#endregion

		/// <summary>
		/// get focus
		/// </summary>
		/// <param name="p_Sender"></param>
		/// <param name="p_E"></param>
		private void CPnlDataTextKeyboard_Load( object p_Sender, EventArgs p_E )
		{
			// Focus is placed on the text box when the control loads so that clicks on the
			// keyboard type into it.
			_TxtUserInput.Focus();
		}

		/// <summary>
		/// Handler for ok and cancel 
		/// </summary>
		/// <param name="p_Sender">Sender</param>
		/// <param name="p_E">EvtArgs</param>
		private void OnButtonClick( object p_Sender, EventArgs p_E )
		{
			if ( _Callback != null )
			{
				// The sender is cast to CRoundedButton, and its Name is matched against the id
				// given to SetButtons.
				CRoundedButton btn = ( CRoundedButton ) p_Sender;
				CheckAndEndEditor( btn.Name != _BtnIdOk );
			}
		}

		/// <summary>
		/// Handler to show keyboard input again if the last input was not valid
		/// </summary>
		/// <param name="p_Sender">Sender</param>
		/// <param name="p_E">EvtArgs</param>
		private void OnButtonWrongInputClick(object p_Sender, EventArgs p_E)
		{
			// Undoes the swap made in CheckAndEndEditor on failed validation; the typed text is
			// kept so the user can correct it.
			_KeyboardImage.Visible = true;
			_BtnBar.Visible = true;
			_PnlInputNotValid.Visible = false;
		}

		/// <summary>
		/// Handler to end kb_entry from invoke call
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void CheckAndEndEditorFromInvoke(Object sender, EventArgs e)
		{
			// Posted through BeginInvoke so validation and the callback run after the current key
			// or mouse handler has returned; this always counts as OK, never as cancel.
			CheckAndEndEditor(false);
		}

		/// <summary>
		/// Check input with validator and close the popup if the input is valid
		/// </summary>
		/// <param name="p_CancelEdit">true if the edit was cancelled</param>
		private void CheckAndEndEditor(bool p_CancelEdit)
		{
			// check, if value is OK 
			if ( (! p_CancelEdit) && ( _Validator != null ) )
			{
				// On failure the keyboard and buttons are hidden behind the error panel and the
				// callback is not invoked, so the editor stays open. Cancel, or a missing
				// validator, skips validation and always invokes the callback.
				if (!_Validator.Validate(_TxtUserInput.Text))
				{
					_PnlInputNotValid.SetUpPnl(_Validator.GetErrorMessage());
					_KeyboardImage.Visible = false;
					_BtnBar.Visible = false;
					_PnlInputNotValid.Visible = true;
					return;
				}

				_Cancelled = p_CancelEdit;
				_Callback.Invoke(this, null);
			}
			else
			{
				_Cancelled = p_CancelEdit;
				_Callback.Invoke(this, null);
			}
		}

		/// <summary>
		/// functions do not do anything
		/// </summary>
		private bool ValidateUserInput()
		{
			return true;
		}

		/// <summary>
		/// does the jop to animation the keys on the keyboardpicturebox
		/// and sends the pressed key to the textbox
		/// </summary>
		/// <param name="p_Sender"></param>
		/// <param name="p_E"></param>
		private void _KeyboardImage_MouseDown( object p_Sender, MouseEventArgs p_E )
		{
			// Focus first so the keystrokes sent below reach the text box.
			_TxtUserInput.Focus();
			int p_YPos = 0;
			int p_Height = 0;
			// GetKey returns the row position and height through the ref arguments, and
			// DrawPressedKey needs them for the highlight.
			KeyDescription key = GetKey(p_E.X, p_E.Y, ref p_YPos, ref p_Height);

			if (key != null)
			{
				if (key.Key == SHIFTKEY)
				{
					_ShiftPressed = !_ShiftPressed;
				}
				else if (key.Key == CAPSKEY)
				{
					_CapsLockPressed = ! _CapsLockPressed;
				}
				else if(key.Key == ENTERKEY)
				{
					BeginInvoke(new EventHandler(CheckAndEndEditorFromInvoke));
				}
				else if (key.Key == BACKKEY)
				{
					// Deletes the character before the caret in the focused text box.
					SendKeys.Send("{BACKSPACE}");
				}

				else
				{
					string pressedKey = GetPressedKey(key);
					string keyToSend = string.Empty;

				    // These characters are wrapped in braces so SendKeys sends them as literal
				    // text, for example "{" becomes "{{}".
				    switch (pressedKey)
				    {
                        // special handling for: { [ " '
				        case "{":
                        case "[":
				        case "\"":
				        case "'":
				            keyToSend = "{";
                            keyToSend += pressedKey;
                            keyToSend += "}";
				            break;

				        default:
				            // A shifted character is sent as the SendKeys shift modifier "+" plus
				            // the unshifted key, so the system layout produces it. Example: shift
				            // and "1" send "+1"; caps lock and "a" give "A", which equals
				            // ShiftKey, so "+a" is sent. Only Key is passed as text, so
				            // shifted-column characters such as % ^ + ( ) never reach SendKeys as
				            // text.
				            if (pressedKey == key.ShiftKey)
				            {
				                keyToSend += "+";
				            }
				            keyToSend += key.Key;
				            break;
				    }

                    try
                        {
                            // Waits until the keystroke is processed; an exception is logged and
                            // swallowed so the keyboard stays usable.
                            SendKeys.SendWait(keyToSend);
                        }
                    catch (Exception e)
                    {
                        _Logger.Error("Error in SendKey:", e);
                    }

	                // Shift is released after every character key; caps lock is left as it is.
	                _ShiftPressed = false;
				}
				// Every key that was hit is highlighted, shift and caps included; MouseUp redraws
				// the base picture afterwards, so the highlight lasts only while the button is
				// held.
				DrawPressedKey(key, p_YPos, p_Height);
			}
		}

		/// <summary>
		/// draw a pressed key with a darker color
		/// </summary>
		/// <param name="p_Key">the kay to draw</param>
		/// <param name="p_YPos">y pos of the line</param>
		/// <param name="p_Height">height of the line</param>
		private void DrawPressedKey(KeyDescription p_Key, int p_YPos, int p_Height)
		{
			// Starts from a copy of the current picture, so shift and caps highlights already
			// drawn stay visible beneath the pressed key.
			Image p_Image = new Bitmap(_KeyboardImage.Image);
			Graphics p_Graphics = Graphics.FromImage(p_Image);
			Rectangle p_RectangleKey = new Rectangle(p_Key.XStart, p_YPos, p_Key.Width, p_Height);
			p_Graphics.DrawImage(_KeyboardDown, p_RectangleKey, p_RectangleKey, GraphicsUnit.Pixel);

			//release last image
			if (_KeyboardImage.Image != null)
			{
				// The old picture is disposed only after the copy has been made from it, so the
				// order of these steps matters.
				_KeyboardImage.Image.Dispose();
			}

			//setup new
			_KeyboardImage.Image = p_Image;
			p_Graphics.Dispose();
		}

		/// <summary>
		/// Calculates what kindo of key is hit under shift or caps lock conditon
		/// </summary>
		/// <param name="p_Key"></param>
		/// <returns></returns>
		private string GetPressedKey(KeyDescription p_Key)
		{
			string p_PressedKey;

			// Shift with caps lock gives lowercase letters, because the two cancel out, but
			// shifted symbols; shift alone gives the shifted form; caps lock alone shifts only
			// keys with Caps set. Example: both on, q gives "q" and ; gives ":".
			if ((_ShiftPressed) && (_CapsLockPressed))
			{
				if (p_Key.Caps)
				{
					p_PressedKey = p_Key.Key;
				}
				else 
				{
					p_PressedKey = p_Key.ShiftKey;
				}
			}

			else if ((_ShiftPressed) && (! _CapsLockPressed))
			{
				p_PressedKey = p_Key.ShiftKey;
			}

			else if ((!_ShiftPressed) && (_CapsLockPressed))
			{
				if (p_Key.Caps)
				{
					p_PressedKey = p_Key.ShiftKey;
				}
				else 
				{
					p_PressedKey = p_Key.Key;
				}
			}
			else
			{
				p_PressedKey = p_Key.Key;
			}

			return p_PressedKey;
		}

		/// <summary>
		/// get the pressed key from a x and and y position
		/// </summary>
		/// <param name="p_X">x pos</param>
		/// <param name="p_Y">ypos</param>
		/// <param name="p_YPos">the ystart of the line were the key was pressed</param>
		/// <param name="p_Height">the height of the line</param>
		/// <returns>retunrs the key if there is one </returns>
		private KeyDescription GetKey(int p_X, int p_Y, ref int p_YPos, ref int p_Height)
		{
			// The first row containing y and the first key in it containing x win; with no match
			// this returns null and leaves the ref values as the caller set them.
			KeyDescription key = null;
			foreach (KeyLineDescription line in _KeyTable)
			{
				if (line.YStart <= p_Y && line.YStart + line.Height > p_Y)
				{
					foreach (KeyDescription k in line.Line)
					{
						if (k.XStart <= p_X && k.XStart + k.Width > p_X)
						{
							key = k;
							p_YPos = line.YStart;
							p_Height = line.Height;
							break;
						}
					}
					if (key != null)
						break;
				}
			}
			return key;
		}

		/// <summary>
		/// redraw keyboard with pressed shift and caps lock keys
		/// </summary>
		private void _KeyboardImage_MouseUp( object p_Sender, MouseEventArgs p_E )
		{
			// Replaces the pressed-key highlight with the base picture plus the current shift and
			// caps state.
			DrawKeyboardWithPresssedShiftAndCaps();
		}

		/// <summary>
		/// redraw keyboard with pressed shift and caps lock keys
		/// </summary>
		private void DrawKeyboardWithPresssedShiftAndCaps()
		{      
			// Always starts from a fresh copy of the up picture, so earlier pressed-key highlights
			// are dropped.
			Image p_Image = new Bitmap(_KeyboardUp);
			Graphics p_Graphics = Graphics.FromImage(p_Image);

			//check shift
			if (_ShiftPressed)
			{
				foreach (Rectangle p_Shift in _ShiftRectangles)
				{
					p_Graphics.DrawImage(_KeyboardDown, p_Shift, p_Shift, GraphicsUnit.Pixel); 
				}
			}

			if (_CapsLockPressed)
			{
				p_Graphics.DrawImage(_KeyboardDown, _CapsLockRectangle, _CapsLockRectangle, GraphicsUnit.Pixel); 
			}

			//release last image
			if (_KeyboardImage.Image != null)
			{
				_KeyboardImage.Image.Dispose();
			}

			//setup new image
			_KeyboardImage.Image = p_Image;

			//release helper
			p_Graphics.Dispose();
		}

		/// <summary>
		/// ends the editor on enter, otherwise lets the validator check the typed char
		/// </summary>
		private void _TxtUserInput_KeyPress(object sender, KeyPressEventArgs e)
		{
			TextBox textBox = (TextBox) sender;
			char c = e.KeyChar;

			// Handles the physical Enter key and the Enter produced by SendKeys. Marking the event
			// handled keeps the character out of the text box, and validation is posted for later.
			if (e.KeyChar == (char) Keys.Enter)
			{
				// cancel directly the event
				e.Handled = true;
				BeginInvoke(new EventHandler(CheckAndEndEditorFromInvoke));
			}
			else if (_Validator != null)
			{
				//must be init
				string newText;
				// The validator receives copies of the selection. Only its boolean result is used:
				// false sets Handled, so the character is not entered. Keystrokes typed by the
				// on-screen keyboard pass through this check as well.
				int selStart = _TxtUserInput.SelectionStart;
				int selLength = _TxtUserInput.SelectionLength;
				e.Handled = !(_Validator.PreValidate(c, textBox.Text, ref selStart, ref selLength, out newText));
			}

		}

		/// <summary>
		/// Methods that give the focus to the textbox, so that the cursor do not disppear in this box
		/// </summary>
		private void CPnlDataTextKeyboard_Paint(object sender, PaintEventArgs e)
		{
			_TxtUserInput.Focus();
		}

		/// <summary>
		/// release image from keyboard as they are not protected
		/// </summary>
		/// <param name="disposing"></param>
		protected override void Dispose(bool disposing)
		{
			// The two keyboard bitmaps and the picture box image are not part of the components
			// container, so each is disposed here and the field set to null.
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
				if (_KeyboardDown != null)
				{
					//release last image
					_KeyboardDown.Dispose();
					_KeyboardDown = null;
				}				
				if (_KeyboardUp != null)
				{
					//release last image
					_KeyboardUp.Dispose();
					_KeyboardUp = null;
				}
				// dispose image of picture
				if (_KeyboardImage.Image != null)
				{
					//release last image
					_KeyboardImage.Image.Dispose();
					_KeyboardImage.Image = null;
				}
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		/// <summary>
		/// Fixed pixel layout: the keyboard picture is 712 by 262 at (6, 39), matching the key
		/// table coordinates. The invalid-input panel sits over the keyboard area and is shown only
		/// after failed validation. The fonts set here are replaced in the constructor.
		/// </summary>
		private void InitializeComponent()
		{
			this._LblDescription = new System.Windows.Forms.Label();
			this._TxtUserInput = new System.Windows.Forms.TextBox();
			this._KeyboardImage = new System.Windows.Forms.PictureBox();
			this._PnlInputNotValid = new CPnlInputNotValid();
			this._BtnBar = new CPnlPopupButtonBar();
			((System.ComponentModel.ISupportInitialize)(this._KeyboardImage)).BeginInit();
			this.SuspendLayout();
			// 
			// _LblDescription
			// 
			this._LblDescription.AutoSize = true;
			this._LblDescription.Font = new System.Drawing.Font("Arial Narrow", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this._LblDescription.Location = new System.Drawing.Point(3, 0);
			this._LblDescription.Name = "_LblDescription";
			this._LblDescription.Size = new System.Drawing.Size(0, 25);
			this._LblDescription.TabIndex = 2;
			// 
			// _TxtUserInput
			// 
			this._TxtUserInput.Font = new System.Drawing.Font("Arial Narrow", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this._TxtUserInput.Location = new System.Drawing.Point(3, 0);
			this._TxtUserInput.Name = "_TxtUserInput";
			this._TxtUserInput.Size = new System.Drawing.Size(720, 33);
			this._TxtUserInput.TabIndex = 31;
			this._TxtUserInput.TabStop = false;
			this._TxtUserInput.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this._TxtUserInput_KeyPress);
			// 
			// _KeyboardImage
			// 
			this._KeyboardImage.Location = new System.Drawing.Point(6, 39);
			this._KeyboardImage.Name = "_KeyboardImage";
			this._KeyboardImage.Size = new System.Drawing.Size(712, 262);
			this._KeyboardImage.TabIndex = 32;
			this._KeyboardImage.TabStop = false;
			this._KeyboardImage.MouseDown += new System.Windows.Forms.MouseEventHandler(this._KeyboardImage_MouseDown);
			this._KeyboardImage.MouseUp += new System.Windows.Forms.MouseEventHandler(this._KeyboardImage_MouseUp);
			// 
			// _PnlInputNotValid
			// 
			this._PnlInputNotValid.Description = "Value not valid";
			this._PnlInputNotValid.Location = new System.Drawing.Point(222, 39);
			this._PnlInputNotValid.Name = "_PnlInputNotValid";
			this._PnlInputNotValid.Size = new System.Drawing.Size(284, 322);
			this._PnlInputNotValid.TabIndex = 34;
			// 
			// _BtnBar
			// 
			this._BtnBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			this._BtnBar.BackColor = System.Drawing.Color.Transparent;
			this._BtnBar.Location = new System.Drawing.Point(0, 311);
			this._BtnBar.Name = "_BtnBar";
			this._BtnBar.Size = new System.Drawing.Size(726, 48);
			this._BtnBar.TabIndex = 33;
			// 
			// CPnlDataTextKeyboard
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this._TxtUserInput);
			this.Controls.Add(this._PnlInputNotValid);
			this.Controls.Add(this._BtnBar);
			this.Controls.Add(this._KeyboardImage);
			this.Controls.Add(this._LblDescription);
			this.Name = "CPnlDataTextKeyboard";
			this.Size = new System.Drawing.Size(726, 361);
			this.Load += new System.EventHandler(this.CPnlDataTextKeyboard_Load);
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.CPnlDataTextKeyboard_Paint);
			((System.ComponentModel.ISupportInitialize)(this._KeyboardImage)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
		
	}
}
