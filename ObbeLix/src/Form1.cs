using System;
using BelviLin.Animation;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.ComponentModel;
using System.Windows.Forms;
using System.Configuration;

namespace ObbeLix
{
	public class Form1 : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Timer tmrClock;
		private System.ComponentModel.IContainer components;
		private DoubleLinearInterpolationTimer	fadeTimer;
		private string imageName;
		private Point oPoint = new Point();
		private bool moving = false;
		private bool resizing = false;
		private bool promptClose = false;
		private bool eKeyPressed = false;
		private OpenFileDialog imgSelectDialog;
		private bool iKeyPressed = false;
		private double desktopOpacity = 0.9f;

		public Form1()
		{
			InitializeComponent();

			//turn on super duper double buffering, for flicker free animation
			this.SetStyle(ControlStyles.UserPaint |
				ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | 
				ControlStyles.DoubleBuffer, true);

			//load the current saved windows size,position,and background opacity
			LoadState();

			// This must come after LoadState so the fade-in target is the saved opacity. The fade
			// starts from the Opacity of 0 set in InitializeComponent.
			fadeTimer = new DoubleLinearInterpolationTimer();
			fadeTimer.AnimationStopped += new EventHandler<EventArgs>(this.fadeTimer_AnimationStopped);
			fadeTimer.From = this.Opacity;
			fadeTimer.To = desktopOpacity;
			fadeTimer.Duration = new System.TimeSpan(0,0,0,0,500);
			fadeTimer.SetOwner(this, "Opacity");
			fadeTimer.AnimationEnd = AnimationEnd.Frozen;
			fadeTimer.AnimationLoop = AnimationLoop.Counter;
			fadeTimer.LoopCount = 1;
			fadeTimer.Start();
		}


		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null ) 
					components.Dispose();//dispose of all resources
			}
			base.Dispose( disposing );
		}


		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.tmrClock =  new System.Windows.Forms.Timer(this.components);
			this.imgSelectDialog = new System.Windows.Forms.OpenFileDialog();
			this.SuspendLayout();
			// 
			// tmrClock
			// 
			this.tmrClock.Enabled = true;
			this.tmrClock.Interval = 1;
			this.tmrClock.Tick += new System.EventHandler(this.timer_Tick);
			// 
			// imgSelectDialog
			// 
			this.imgSelectDialog.FileName = "imgSelectDialog";
			// 
			// Form1
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.Color.White;
			this.ClientSize = new System.Drawing.Size(200, 200);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.MaximizeBox = false;
			this.MaximumSize = new System.Drawing.Size(400, 400);
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(100, 100);
			this.Name = "Form1";
			this.Opacity = 0;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "Nora\'s Famous Clock...";
			this.TransparencyKey = System.Drawing.Color.White;
			this.ResumeLayout(false);

		}
		#endregion
		/// <summary>
		/// Paint the form
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			//hour colors
			Color[] hourColors = {Color.LightGoldenrodYellow, Color.Blue, 
							Color.Green, Color.Purple, Color.Yellow, Color.Orange,
							Color.Brown, Color.BlueViolet, Color.BurlyWood,
							Color.Bisque, Color.Chartreuse, Color.Coral };

			//save an instance of the current date and time

			DateTime date = DateTime.Now;
			//get the region to draw to:
			Rectangle region = ClientRectangle;
			// The clock is kept 2 px inside the client area on every side, so 200x200 becomes
			// 196x196 at (2,2).
			region.Inflate(-2,-2);


			//Set smooth drawing.
			e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
			//draw each pie slice
			float sweep = 360 / hourColors.Length;
			// Integer division gives 30. Starting at -75 puts slice i from -75 + 30i to -45 + 30i.
			// After the loop start has gone round to 285, which is the same angle as -75.
			float start = -90 + sweep / 2;
			for(int i = 0; i < hourColors.Length; i++)
			{
				using(SolidBrush brush = new SolidBrush(hourColors[i]))
					e.Graphics.FillPie(brush, region, 
						start, sweep);
				start += sweep;
			}
			//Start drawing pie slices for each hour, in the current hour color.
			//Outer slice:_______
			Rectangle fillRect = region;
			// Each side is inset by 10% of the size. At 196 px that is 19 px a side, giving 158,
			// and the coloured ring is what shows between the two.
			fillRect.Inflate((int)-(fillRect.Width * 0.1), (int)-(fillRect.Height * 0.1));

			//First, set the start angle at what the hour is:

			start += ((date.Hour > 12 ? date.Hour - 12 : date.Hour) + date.Minute / 60f) * sweep;//get smooth minute hand 

			// Normally the dark fill covers 11 of the 12 slices (30 * 11 = 330 degrees), leaving a
			// gap centred on the hour hand. It covers the full 360 while Shift is held or the
			// close or image prompt is up, so the text sits on dark. At 3:00 start is 285 + 90 =
			// 375, so the fill runs 375 to 705 and the gap spans -15 to 15, centred on 3 o'clock.
			sweep *= hourColors.Length - (IsShiftPressed() || promptClose || iKeyPressed ? 0 : 1);
			//Create a color gradient
			LinearGradientBrush lgb = new LinearGradientBrush(fillRect, Color.FromArgb(245, Color.Black),
				Color.FromArgb(235, Color.Black), start);
			e.Graphics.FillPie(lgb, fillRect, start, sweep);
			lgb.Dispose();

			//Inner slice:_______
			fillRect.Inflate((int)-(fillRect.Width * 0.01), (int)-(fillRect.Height * 0.01));

			lgb = new LinearGradientBrush(fillRect, Color.FromArgb(32, Color.WhiteSmoke),
				Color.FromArgb(0, Color.WhiteSmoke), start);
			e.Graphics.FillPie(lgb, fillRect, start, sweep);
			lgb.Dispose();

			//If the shift key is pressed, or the form is closing, draw the
			//Text on the form.

			if(IsShiftPressed() || promptClose)
			{
				string text = (promptClose ? "Close?" : date.ToString());
				this.DrawReflectiveText(e.Graphics, text, region);
			}

			//If the e key is pressed, draw the image on the
			//clock.
			if(eKeyPressed && System.IO.File.Exists(imageName))
			{
				// The file is reloaded on every paint while E is held and disposed right after
				// drawing. A saved file that is gone draws nothing.
				using(Bitmap image = new Bitmap(imageName))
				{
					this.DrawReflectiveImage(e.Graphics, image, region);
				}
			}

			//if the i key is pressed, ask for an image on the form.
			if(iKeyPressed)
			{
				this.DrawReflectiveText(e.Graphics, "Image?", region);
			}

			//Draw the main clock grapically, with a small seconds 
			//slice that is an inner red circle, spinning once per minute.
			//first, set a clip area around the edge of the clock and do the seconds
			//hand that way.
			GraphicsPath seconds = new GraphicsPath();

			// This roughly undoes the 1% inset so the excluded ellipse matches the outer dark
			// fill. The red slice then only shows in the coloured ring outside it.
			fillRect.Inflate((int)(fillRect.Width * 0.01), (int)(fillRect.Height * 0.01));

			seconds.AddEllipse(fillRect);
			seconds.CloseFigure();


			Region drawArea = new Region(region);
			drawArea.Exclude(seconds);

			e.Graphics.Clip = drawArea;
			drawArea.Dispose();
			seconds.Dispose();
	
			//Now draw the seconds pie slice

			sweep = 6;//6 degrees in a second
			// Adding the milliseconds makes the slice sweep smoothly. At 15.5 s the slice starts
			// at -90 + 15.5 * 6 = 3 degrees.
			start = -90 + (date.Second + date.Millisecond / 1000f) * sweep;

			//draw the pie slice
			using(SolidBrush red = new SolidBrush(Color.FromArgb(245, Color.Red)))
				e.Graphics.FillPie(red,
					region, start, sweep);

			//remove the regional clip from the graphics surface
			e.Graphics.SetClip(region);
			//Draw the shadowing with its own gradient brush...
			GraphicsPath gp = new GraphicsPath();
			gp.AddEllipse(region);
			PathGradientBrush pth = new PathGradientBrush(gp);
			//add bright fill
			pth.CenterColor = Color.FromArgb(64, Color.White);
			//add special darker region
			pth.SurroundColors = new Color[]{Color.FromArgb(180, 25, 25, 25)};
			//focus the region to the general center of the clock (90%)
			pth.FocusScales = new PointF(0.9f, 0.9f);
			//draw the brush to the graphics surface
			e.Graphics.FillPath(pth, gp);
			pth.Dispose();
			gp.Dispose();
			//while resizing, clip the form to a circle
			if(resizing)
			{
				GraphicsPath path = new GraphicsPath();
				region.Inflate(-2,-2);
				path.AddEllipse(region);
				// The window region is set only here, as an ellipse inset 4 px from the client
				// area. Otherwise the see-through corners come from the white BackColor matching
				// TransparencyKey.
				this.Region = new Region(path);
				path.Dispose();
			}




			//Graphix done at last!!!
		}
		/// <summary>
		/// Draw reflective text
		/// </summary>
		private void DrawReflectiveText(Graphics grfx, string text, Rectangle bounds)
		{
			//save the graphics state
			GraphicsState gfxState = grfx.Save();
			//create a text alignment format -
			StringFormat format = new StringFormat();
			format.Alignment = StringAlignment.Center;
			//create a font for the text
			int dim = Math.Min(this.Width, this.Height);
			// The font is one eighth of the smaller dimension, so 25 px at 200x200.
			Font font = new Font("Arial", dim / 8, GraphicsUnit.Pixel);
			//divide the bounds in-half
			bounds.Height /= 2;
			//draw the text...
			format.LineAlignment = StringAlignment.Far;
			grfx.DrawString(text, font, Brushes.White, bounds, format);

			//...then draw a flipped and translated part to simulate reflection
			//create a basic gradient over the inverted texture
			format.LineAlignment = StringAlignment.Center;
			// The text sits bottom-aligned in the top half of the bounds. The faint copy below it
			// is drawn flipped and fades out.
			LinearGradientBrush lgb = new LinearGradientBrush(bounds, 
				Color.FromArgb(25, Color.White), 
				Color.FromArgb(0, Color.White), 
				LinearGradientMode.Vertical);
			//translate the canvas downwards
			grfx.TranslateTransform(0, bounds.Height + font.Height);

			//flip the canvas over on vertical plane
			grfx.ScaleTransform(1, -1);
			//draw the reversed gradient text
			grfx.DrawString(text, font, lgb, bounds, format);
			//dispose of temporary items
			lgb.Dispose();
			font.Dispose();
			format.Dispose();
			//restore graphics state
			grfx.Restore(gfxState);
		}
		/// <summary>
		/// draw an image clipped to a circle
		/// </summary>
		private void DrawReflectiveImage(Graphics grfx, Bitmap image, Rectangle bounds)
		{
			//save the graphics state
			GraphicsState gfxState = grfx.Save();
		
			//Set up a clip area, so the image is circular, then draw it
			GraphicsPath gp = new GraphicsPath();
			gp.AddEllipse(bounds);
			grfx.SetClip(gp);
          
			//draw the image to the graphics surface
			grfx.DrawImage(image, bounds);
			//dispose items
			gp.Dispose();
			//restore graphics state
			grfx.Restore(gfxState);

		}


		//fade animation finished
		void fadeTimer_AnimationStopped(object sender, EventArgs e)
		{
			// An opacity of 0 can only follow the fade-out started by Y, so it closes the form.
			// Any other end is the start-up fade-in, and the clock timer stays on.
			if(this.Opacity == 0)
			{
				this.Close();
			}
			else
			{
				tmrClock.Enabled = true;
			}
		}
		#region Main and Timer
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			//Call on the form.
			Application.Run(new Form1());
			
		}

		/// <summary>
		/// Call for the clock to refresh
		/// </summary>
		private void timer_Tick(object sender, System.EventArgs e)
		{
			// Refresh repaints right away, and the timer's 1 ms interval drives the smooth seconds
			// slice.
			this.Refresh();
		}
		#endregion
		#region Mouse and Key functions
		/// <summary>
		/// Mouse down event
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown (e);
			oPoint = e.Location;
			if(IsCTRLPressed())
			{
				resizing = true;
			}
			else
			{
				moving = true;
			}
		}
		/// <summary>
		/// behavior when dragging the mouse
		/// </summary>
		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove (e);
			//shift form if moving
			if(moving)
			{
				// oPoint is client-relative, so moving by the offset from it keeps the grabbed
				// point under the cursor.
				this.Location = new Point(this.Location.X + (e.Location.X - oPoint.X), this.Location.Y + (e.Location.Y - oPoint.Y));
			}
			else if(resizing == true)//else resize form by uniform increments.
			{
				// Both sides take the cursor's X, so the window stays square. It is clamped to at
				// least 100, and MaximumSize caps it at 400.
				this.Size = new Size((e.Location.X < 100 ? 100 :e.Location.X),(e.Location.X < 100 ? 100 :e.Location.X));
			}
		}
		/// <summary>
		/// Behavior when the mouse is released
		/// </summary>
		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp (e);
			if(moving)
			{
				moving = false;
			}
			else if(resizing)
			{
				resizing = false;
			}
		}
		/// <summary>
		/// Behavior when a key is pressed
		/// </summary>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown (e);
			//Check to see if the Escape key was pressed
			if(e.KeyCode == Keys.Escape)
			{
				promptClose = true;
			}
			else if(e.KeyCode == Keys.E)
			{
				eKeyPressed = true;
			}
			else if(e.KeyCode == Keys.I)
			{
				iKeyPressed = true;
			}
			else if(promptClose)
			{
				//if the prompt close was active and then another key was
				//pressed, determine what it was:
				//return to normal
				if(e.KeyCode == Keys.Y)
				{
					// The clock stops repainting during the fade-out. AnimationStopped then closes
					// the form.
					tmrClock.Enabled = false;						
					//Animate a smooth fade
					fadeTimer.From = this.Opacity;
					fadeTimer.To = 0;
					fadeTimer.Duration = new System.TimeSpan(0,0,0,0,250);
					fadeTimer.SetOwner(this, "Opacity");
					fadeTimer.AnimationEnd = AnimationEnd.Frozen;
					fadeTimer.AnimationLoop = AnimationLoop.Counter;
					fadeTimer.LoopCount = 1;
					fadeTimer.Start();
				}
				else
				{
					promptClose = false;
				}
			}
		}
		/// <summary>
		/// behavior when a key is released from the press state.
		/// </summary>
		protected override void OnKeyUp(KeyEventArgs e)
		{
			base.OnKeyUp (e);
			if(e.KeyCode == Keys.E)
			{
				eKeyPressed = false;
			}
			else if(e.KeyCode == Keys.I)
			{
				this.iKeyPressed = false;
				// The modal dialog opens on release, after the "Image?" prompt flag is cleared.
				PromptForImageFile();
			}
		}
		#endregion
		#region Key combinations & File selector
		/// <summary>
		/// a convenience function to test for a combination of keys
		/// </summary>
		protected bool IsShiftPressed()
		{
			// An exact match means Shift alone. Shift with Ctrl or Alt returns false.
			if(System.Windows.Forms.Control.ModifierKeys == Keys.Shift)
			{
				return true;
			}
			else
			{
				return false;
			}
		}
		/// <summary>
		/// test for a combination of keys aka CTRL
		/// </summary>
		protected bool IsCTRLPressed()
		{
			// Ctrl alone is required. Ctrl plus Shift starts a move, not a resize.
			if(System.Windows.Forms.Control.ModifierKeys == Keys.Control)
			{
				return true;
			}
			else
			{
				return false;
			}
		}
		/// <summary>
		/// simple image selection dialog
		/// </summary>
		protected void PromptForImageFile()
		{
			imgSelectDialog.Title = "Select Image";
			imgSelectDialog.Filter = "Windows Bitmaps|*.bmp|JPEG Files|*.jpg";
			DialogResult result = imgSelectDialog.ShowDialog();
			// Cancel clears imageName, so E then draws nothing.
			if(result != DialogResult.Cancel)
			{
				imageName = imgSelectDialog.FileName;
			}
			else
			{
				imageName = "";
			}
		}
		#endregion
		#region Save and Load State of Clock ( Size, Position, Opacity)

		/// <summary>
		/// When closing the form, save the state of the clock.
		/// </summary>
		protected override void OnClosing(CancelEventArgs e)
		{
			
			// State is saved even if a later handler cancels the close.
			SaveState();
			base.OnClosing (e);
		
		}
		/// <summary>
		/// Load method, loads the last state of the clock (except for the timer state).
		/// </summary>
		protected void LoadState()
		{
			// A non-numeric value throws and is shown, and the keys after it are not read.
			try
			{
				//read each key
				Location = new Point(Convert.ToInt32(ConfigurationManager.AppSettings["X"]),
				Convert.ToInt32(ConfigurationManager.AppSettings["Y"]));

				// Convert maps a missing key to 0. A zero size is raised to MinimumSize 100.
				Size = new Size(Convert.ToInt32(ConfigurationManager.AppSettings["Width"]),
				Convert.ToInt32(ConfigurationManager.AppSettings["Height"]));

				// Without an Opacity key the default stays, as 0 would fade in to nothing and close.
				if(ConfigurationManager.AppSettings["Opacity"] != null)
					desktopOpacity = Convert.ToDouble(ConfigurationManager.AppSettings["Opacity"]);

				imageName = Convert.ToString(ConfigurationManager.AppSettings["ImageName"]);
			}
			catch(Exception e)
			{
				MessageBox.Show(e.ToString());
			}


		}
		/// <summary>
		/// Save function for the state of the settings of the clock.
		/// </summary>
		protected void SaveState()
		{
			// Every key must already exist in the config file. A missing one throws, the error is
			// shown, and the keys after it are not written.
			try
			{
				//instance of the current config stream.
				Configuration configFile = ConfigurationManager.OpenExeConfiguration(Application.ExecutablePath);
				
				//overwrite each settings key with the new state
				configFile.AppSettings.Settings["X"].Value  = this.Location.X.ToString();
				configFile.AppSettings.Settings["Y"].Value  = this.Location.Y.ToString();
				configFile.AppSettings.Settings["Width"].Value  = this.Size.Width.ToString();
				configFile.AppSettings.Settings["Height"].Value  = this.Size.Height.ToString();
				configFile.AppSettings.Settings["ImageName"].Value  = this.imageName;
				//save the new changes
				configFile.Save();

			}
			catch(Exception e)
			{

				MessageBox.Show(e.ToString());
			}
		}
		#endregion
	}
}
