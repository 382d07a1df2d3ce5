using System;
using System.Windows.Forms;
using System.Drawing;

namespace PrivoLix.StyleGuard.Browser
{
    partial class BrowseCollections
    {
        #region " Handle Mouse Events and Mouse Cursor Changes "

        // code to handle when the form is being painted
        private void frmBounds_Paint(object sender, PaintEventArgs e)
        {
            // populate the bounders

            // top left rectangle conrol
            this.R1 = new Rectangle(new Point(this.ClientRectangle.X, this.ClientRectangle.Y), new Size(VIRTUALBORDERX, VIRTUALBORDERY));
            // top border conrol
            this.R2 = new Rectangle(new Point(this.ClientRectangle.X + this.R1.Width, this.ClientRectangle.Y), new Size(this.ClientRectangle.Width - (this.R1.Width * 2), this.R1.Height));
            // top right conrol
            this.R3 = new Rectangle(new Point(this.ClientRectangle.X + this.R1.Width + this.R2.Width, this.ClientRectangle.Y), new Size(VIRTUALBORDERX, VIRTUALBORDERY));
            // left border control
            this.R4 = new Rectangle(new Point(this.ClientRectangle.X, this.ClientRectangle.Y + this.R1.Height), new Size(this.R1.Width, this.ClientRectangle.Height - (this.R1.Height * 2)));
            // middle area
            this.R5 = new Rectangle(new Point(this.ClientRectangle.X + this.R4.Width, this.ClientRectangle.Y + this.R1.Height), new Size(this.R2.Width, this.R4.Height));
            // right border control
            this.R6 = new Rectangle(new Point(this.ClientRectangle.X + this.R4.Width + this.R5.Width, this.ClientRectangle.Y + this.R1.Height), new Size(this.R3.Width, this.R4.Height));
            // bottom left corner control
            this.R7 = new Rectangle(new Point(this.ClientRectangle.X, this.ClientRectangle.Y + this.R1.Height + this.R4.Height), new Size(VIRTUALBORDERX, VIRTUALBORDERY));
            // bottom control
            this.R8 = new Rectangle(new Point(this.ClientRectangle.X + this.R7.Width, this.ClientRectangle.Y + this.R1.Height + this.R4.Height), new Size(this.ClientRectangle.Width - (this.R7.Width * 2), this.R7.Height));
            // bottom right control
            this.R9 = new Rectangle(new Point(this.ClientRectangle.X + this.R7.Width + this.R8.Width, this.ClientRectangle.Y + this.R1.Height + this.R4.Height), new Size(VIRTUALBORDERX, VIRTUALBORDERY));

            // only shows the helper graphics if show virtual GRAPHICS is set to true.
            if ((SHOWVIRTUALBORDERS))
            {
                // get the graphics that define how the form looks
                Graphics g = e.Graphics;

                // making the area clear but still allowing the event to fire
                g.FillRectangle(Brushes.White, R5);

                // fill in the top border & bottom border
                for (int i = 0; i < Width; i += 18)
                {
                    g.DrawImage(this.borderImages.Images[1], new Rectangle(R2.Left + i, R2.Top, 20, R2.Height));
                    g.DrawImage(this.borderImages.Images[5], new Rectangle(R8.Left + i, R8.Top, 20, R8.Height));
                }

                // fill in the right side border & the left side border
                for (int i = 0; i < Height; i += 9)
                {
                    g.DrawImage(this.borderImages.Images[3], new Rectangle(R6.Left, R6.Top + i, R6.Width, 10));
                    g.DrawImage(this.borderImages.Images[7], new Rectangle(R4.Left, R4.Top + i, R4.Width, 10));
                }

                // draw the top left, top right, bottem right and bottem left
                g.DrawImage(this.borderImages.Images[0], R1);
                g.DrawImage(this.borderImages.Images[2], R3);
                g.DrawImage(this.borderImages.Images[6], R7);
                g.DrawImage(this.borderImages.Images[4], R9);
            }
        }

        // code to start the resizing of the control when the left button of the mouse is pressed
        private void frmBounds_MouseDown(object sender, MouseEventArgs e)
        {
            // only resize on left click
            MouseButtons B = e.Button;

            if (B == MouseButtons.Left)
            {
                // check to see where the mouse is and start resizing
                if (R1.Contains(MOUSEPOS))
                {
                    ISREZISING = true;
                    ISRESIZINGTOPLEFT = true;
                    RESIZESTART = PointToScreen(new Point(e.X, e.Y));
                }
                if (R2.Contains(MOUSEPOS))
                {
                    ISREZISING = true;
                    ISRESIZINGTOP = true;
                    RESIZESTART = PointToScreen(new Point(e.X, e.Y));
                }
                if (R3.Contains(MOUSEPOS))
                {
                    ISREZISING = true;
                    ISRESIZINGTOPRIGHT = true;
                    RESIZESTART = PointToScreen(new Point(e.X, e.Y));
                }
                if (R4.Contains(MOUSEPOS))
                {
                    ISREZISING = true;
                    ISRESIZINGLEFT = true;
                    RESIZESTART = PointToScreen(new Point(e.X, e.Y));
                }
                if (R5.Contains(MOUSEPOS))
                {
                    ISMOVING = true;
                    ISREZISING = false;
                    MOUSEPOS = new Point(e.X, e.Y);
                    Cursor = Cursors.SizeAll;
                }
                if (R6.Contains(MOUSEPOS))
                {
                    ISREZISING = true;
                    ISRESIZINGRIGHT = true;
                    RESIZESTART = PointToScreen(new Point(e.X, e.Y));
                }
                if (R7.Contains(MOUSEPOS))
                {
                    ISREZISING = true;
                    ISRESIZINGBOTTOMLEFT = true;
                    RESIZESTART = PointToScreen(new Point(e.X, e.Y));
                }
                if (R8.Contains(MOUSEPOS))
                {
                    ISREZISING = true;
                    ISRESIZINGBOTTOM = true;
                    RESIZESTART = PointToScreen(new Point(e.X, e.Y));
                }
                if (R9.Contains(MOUSEPOS))
                {
                    ISREZISING = true;
                    ISRESIZINGBOTTOMRIGHT = true;
                    RESIZESTART = PointToScreen(new Point(e.X, e.Y));
                }
            }
        } // frmBounds_MouseDown()

        // figures out where the mouse should change for resizing if needed.
        private void frmBounds_MouseMove(object sender, MouseEventArgs e)
        {
            // the actual bounds of the form
            RESIZEDESTINATION = PointToScreen(new Point(e.X, e.Y));

            R0 = Bounds;

            // check if the form is capturing mouse input
            if ((!(Capture)))
            {
                // check which area the mouse is in and set the mouse cursor accordingly
                MOUSEPOS = new Point(e.X, e.Y);
                if (R1.Contains(MOUSEPOS))
                {
                    Cursor = Cursors.SizeNWSE;
                }
                if (R2.Contains(MOUSEPOS))
                {
                    Cursor = Cursors.SizeNS;
                }
                if (R3.Contains(MOUSEPOS))
                {
                    Cursor = Cursors.SizeNESW;
                }
                if (R4.Contains(MOUSEPOS))
                {
                    Cursor = Cursors.SizeWE;
                }
                if (R5.Contains(MOUSEPOS))
                {
                    Cursor = Cursors.Default;
                }
                if (R6.Contains(MOUSEPOS))
                {
                    Cursor = Cursors.SizeWE;
                }
                if (R7.Contains(MOUSEPOS))
                {
                    Cursor = Cursors.SizeNESW;
                }
                if (R8.Contains(MOUSEPOS))
                {
                    Cursor = Cursors.SizeNS;
                }
                if (R9.Contains(MOUSEPOS))
                {
                    Cursor = Cursors.SizeNWSE;
                }
            }
            else
            {
                // if the mouse is moving the form
                if ((ISMOVING))
                {
                    // not resizing
                    ISREZISING = false;
                    // set the destination point for the form
                    Location = new Point((Control.MousePosition.X - MOUSEPOS.X), (Control.MousePosition.Y - MOUSEPOS.Y));
                }
                else
                {
                    // check if the form is beining resized
                    if ((ISREZISING))
                    {
                        // not moving the form
                        ISMOVING = false;
                        // check where the mouse is in relation to the bounding rectangle
                        if ((ISRESIZINGTOPLEFT))
                        {
                            // resize the form from the top left corner
                            Bounds = new Rectangle((R0.X + RESIZEDESTINATION.X) - RESIZESTART.X, (R0.Y + RESIZEDESTINATION.Y) - RESIZESTART.Y, (R0.Width - RESIZEDESTINATION.X) + RESIZESTART.X, (R0.Height - RESIZEDESTINATION.Y) + RESIZESTART.Y);
                        }
                        if ((ISRESIZINGTOP))
                        {
                            // resize the form from the top
                            Bounds = new Rectangle(R0.X, (R0.Y + RESIZEDESTINATION.Y) - RESIZESTART.Y, R0.Width, (R0.Height - RESIZEDESTINATION.Y) + RESIZESTART.Y);
                        }
                        if ((ISRESIZINGTOPRIGHT))
                        {
                            // resize the form from the top right corner
                            Bounds = new Rectangle(R0.X, (R0.Y + RESIZEDESTINATION.Y) - RESIZESTART.Y, (R0.Width + RESIZEDESTINATION.X) - RESIZESTART.X, (R0.Height - RESIZEDESTINATION.Y) + RESIZESTART.Y);
                        }
                        if ((ISRESIZINGLEFT))
                        {
                            // resize the form from the left
                            Bounds = new Rectangle((R0.X + RESIZEDESTINATION.X) - RESIZESTART.X, R0.Y, (R0.Width - RESIZEDESTINATION.X) + RESIZESTART.X, R0.Height);
                        }
                        if ((ISRESIZINGRIGHT))
                        {
                            // resize the form from the right
                            Bounds = new Rectangle(R0.X, R0.Y, (R0.Width + RESIZEDESTINATION.X) - RESIZESTART.X, R0.Height);
                        }
                        if ((ISRESIZINGBOTTOMLEFT))
                        {
                            // resize the form from the bottom left corner
                            Bounds = new Rectangle((R0.X + RESIZEDESTINATION.X) - RESIZESTART.X, R0.Y, (R0.Width - RESIZEDESTINATION.X) + RESIZESTART.X, (R0.Height + RESIZEDESTINATION.Y) - RESIZESTART.Y);
                        }
                        if ((ISRESIZINGBOTTOM))
                        {
                            // resize the form from the bottom
                            Bounds = new Rectangle(R0.X, R0.Y, R0.Width, (R0.Height + RESIZEDESTINATION.Y) - RESIZESTART.Y);
                        }
                        if ((ISRESIZINGBOTTOMRIGHT))
                        {
                            // resize the form from the bottom right
                            Bounds = new Rectangle(R0.X, R0.Y, (R0.Width + RESIZEDESTINATION.X) - RESIZESTART.X, (R0.Height + RESIZEDESTINATION.Y) - RESIZESTART.Y);
                        }
                        // resize the distance between where we started to where we are now.
                        RESIZESTART = RESIZEDESTINATION;
                        // tell the form to repaint
                        Invalidate();
                    }
                }
            }
        } // frmBounds_MouseMove()

        // handles the resizing of the form
        private void frmBounds_Resize(object sender, EventArgs e)
        {
            // check the height to make sure it is not larger than the specifed MAXHEIGHT
            if (Height > MAXHEIGHT)
            {
                Capture = false;
                Height = MAXHEIGHT;
            }
            // check the height to make sure it is not smaller than the specifed MINHEIGHT
            if (Height < MINHEIGHT)
            {
                Capture = false;
                Height = MINHEIGHT;
            }

            // check the width to make sure it is not larger than the specifed MAXWIDTH
            if (Width > MAXWIDTH)
            {
                Capture = false;
                Width = MAXWIDTH;
            }
            // check the width to make sure it is not smaller than the specifed MINWIDTH
            if (Width < MINWIDTH)
            {
                Capture = false;
                Width = MINWIDTH;
            }

            collectionsListView.Width = (Width / 2) - (2 * collectionsListView.Left) - VIRTUALBORDERX - 20;
            stylesListView.Width = collectionsListView.Width;
            serverCollectionsListView.Width = collectionsListView.Width;
            searchBox.Width = collectionsListView.Width;

            collectionsListView.Top = searchBox.Bottom + 1;
            stylesListView.Top = collectionsListView.Top;
            serverCollectionsListView.Top = collectionsListView.Top;

            detailBrowser.Width = collectionsListView.Width + indexPanel.Width + 30;
            detailBrowser.Left = (Width / 2) + collectionsListView.Left - 20;

            collectionsListView.Height = Height - (2 * collectionsListView.Top) - VIRTUALBORDERY - searchBox.Height;
            stylesListView.Height = collectionsListView.Height;
            serverCollectionsListView.Height = collectionsListView.Height;

            detailBrowser.Height = collectionsListView.Height + searchBox.Height + toolbarPanel.Height;

            if (collectionsListView.Columns.Count > 0)
            {
                collectionsListView.Columns[0].Width = collectionsListView.Width - 25;
            }

            if (stylesListView.Columns.Count > 0)
            {
                stylesListView.Columns[0].Width = stylesListView.Width - 25;
            }

            if (serverCollectionsListView.Columns.Count > 0)
            {
                serverCollectionsListView.Columns[0].Width = serverCollectionsListView.Width - 25;
            }

            toolbarPanel.Top = collectionsListView.Bottom - 1;
            toolbarPanel.Width = collectionsListView.Width;

            indexPanel.Top = collectionsListView.Top;
            indexPanel.Left = collectionsListView.Right - 1;
            indexPanel.Height = collectionsListView.Height;
            indexPanel.Width = indexPanel.VerticalScroll.Visible ? 26 + SystemInformation.VerticalScrollBarWidth : 26;

            centerSpine.Height = Height - (2 * VIRTUALBORDERY);
            centerSpine.Top = VIRTUALBORDERY;
            centerSpine.Left = (Width / 2) - (centerSpine.Width / 3 * 2) - 10;

            // Toolbar
            //
            int buttonWidth = (toolbarPanel.Width / 3) - 4;

            collectionsRadioButton.Width = buttonWidth;
            stylesRadioButton.Width = buttonWidth;
            moreCollectionsRadioButton.Width = buttonWidth;

            collectionsRadioButton.Left = 1;
            moreCollectionsRadioButton.Left = toolbarPanel.Width - moreCollectionsRadioButton.Width - 4;
            stylesRadioButton.Left = collectionsRadioButton.Right + ((moreCollectionsRadioButton.Left - collectionsRadioButton.Right - stylesRadioButton.Width) / 2);
        }

        // handles when the left mouse button is released
        private void frmBounds_MouseUp(object sender, MouseEventArgs e)
        {
            // stop resizing/moving
            ISMOVING = false;
            ISREZISING = false;
            ISRESIZINGLEFT = false;
            ISRESIZINGRIGHT = false;
            ISRESIZINGTOP = false;
            ISRESIZINGBOTTOM = false;
            ISRESIZINGTOPRIGHT = false;
            ISRESIZINGTOPLEFT = false;
            ISRESIZINGBOTTOMRIGHT = false;
            ISRESIZINGBOTTOMLEFT = false;
            // tell the form to repaint
            Invalidate();
        } // frmBounds_MouseUp()

        #endregion
    }
}
