/*
 * Supplies the helpers behind the browser views. They fill and switch the three list views, show
 * the wait panel and build the detail pane's HTML for installed and catalog collections. They also
 * run activation. ActivateCollection builds an encrypted token URL and either opens it in the
 * detail browser or passes it to the no-proxy dialog. The result, read from the loaded page or
 * returned by the dialog, goes to ProcessActivationResults. That method checks the machine name
 * and the activation time, applies the expiry and parameter, stores the parameter in the registry
 * and reloads the collections.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using PrivoLix.StyleGuard.Core;
using System.IO;
using Ionic.Zip;

using PrivoLix.StyleGuard.Browser.Properties;
using System.Globalization;
using System.Resources;
using System.Drawing.Imaging;
using System.Web;

namespace PrivoLix.StyleGuard.Browser
{
    /// <summary>
    /// Handles general utility support functions
    /// </summary>
    partial class BrowseCollections
    {
        /// <summary>
        /// Accepts only a control whose exact type is RadioButton, so subclasses are ignored. It
        /// unchecks a checked button before checking it so that CheckedChanged fires and the view
        /// reloads even when the button was already on.
        /// </summary>
        private void ToggleCollectionTabView(Control ctrlView)
        {
            if (!ctrlView.GetType().Equals(typeof(System.Windows.Forms.RadioButton))) return;

            var rb = (RadioButton)ctrlView;

            if (rb.Checked)
            {
                rb.Checked = false;
            }

            rb.Checked = true;
        }

        private void ClearDetailsDisplay()
        {
            DisplayDetail(String.Empty, String.Empty, String.Empty);
        }

        /// <summary>
        /// Centres the panel on the form, then calls Application.DoEvents so it paints before long
        /// work on the UI thread. While DoEvents runs, other queued messages, such as logo posts
        /// from UpdateServerCollectionImages, are processed.
        /// </summary>
        private void ShowWaitPanel()
        {
            waitPanel.Left = (Width / 2) - (waitPanel.Width / 2);
            waitPanel.Top = (Height / 2) - (waitPanel.Height / 2);

            waitPanel.Refresh();
            waitPanel.Visible = true;
            waitPanel.BringToFront();

            Application.DoEvents();
        }

        private void HideWaitPanel()
        {
            waitPanel.Visible = false;
        }

        /// <summary>
        /// Rebuilds the styles list for one collection: items sorted by name, grouped by first
        /// letter and shown in Details view. An unactivated collection gets a warning and the
        /// styles button is unchecked before the wait panel appears. An ID that is not in
        /// _collections leaves the list untouched.
        /// </summary>
        private void ShowStylesFromCollection(Guid collectionID)
        {
            var col = _collections.Find(c => c.ID == collectionID);

            if (col != null)
            {
                if (!col.Activated)
                {
                    MessageBox.Show("Unable to show styles for this collection. Activate the collection first in order to view the styles associated with this collection.", MessageBoxErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    stylesRadioButton.Checked = false;
                    return;
                }

                ShowWaitPanel();

                stylesListView.BeginUpdate();
                stylesListView.Items.Clear();
                stylesListView.CheckBoxes = false;
                stylesListView.View = View.Details;

                foreach (var s in col.AllStyles.OrderBy(s => s.Name))
                {
                    var item = new ListViewItem()
                    {
                        Text = s.Name,
                        Tag = s.ID,
                        ImageKey = col.ID.ToString()
                    };

                    // The first letter is upper-cased, and anything outside A to Z goes to "#".
                    // For example, "Zebra" is filed under "Z" and "3 Column" under "#".
                    var indexer = item.Text.Substring(0, 1).ToUpper();
                    if (indexer.ToCharArray()[0] < 'A' || indexer.ToCharArray()[0] > 'Z') indexer = "#";

                    // Groups are keyed by that letter and created on first use. IndexButton_Click
                    // finds them by the button's text, so the keys must stay single letters or
                    // "#".
                    var group = stylesListView.Groups[indexer] ?? stylesListView.Groups.Add(indexer, indexer);

                    item.Group = group;

                    stylesListView.Items.Add(item);
                }

                if (stylesListView.Items.Count > 0)
                {
                    // Selecting the first item raises SelectedIndexChanged and so calls
                    // UpdateStyleDetails, which relies on the Tag that the caller set beforehand.
                    stylesListView.Items[0].Selected = true;
                }

                stylesListView.EndUpdate();

                DisplayListView(stylesListView);
            }

            HideWaitPanel();
        }

        /// <summary>
        /// Makes exactly one of the three lists visible. The search box, its label and the letter
        /// index appear only with the styles list. Passing any other ListView hides all three
        /// lists.
        /// </summary>
        private void DisplayListView(ListView listView)
        {
            var isStylesListView = listView == stylesListView;
            var isCollectionslistView = listView == collectionsListView;
            var isServerCollectionslistView = listView == serverCollectionsListView;

            collectionsListView.Visible = isCollectionslistView;
            stylesListView.Visible = isStylesListView;

            searchBox.Visible = isStylesListView;
            searchLabel.Visible = isStylesListView;
            indexPanel.Visible = isStylesListView;

            serverCollectionsListView.Visible = isServerCollectionslistView;
        }

        private void DisplayCollectionDetails(Guid collectionID, CollectionType collectionType)
        {
            // The pane is cleared first, so an ID that is not found leaves it blank.
            ClearDetailsDisplay();

            switch (collectionType)
            {
                case CollectionType.User:

                    var col = _collections.Find(c => c.ID == collectionID);

                    if (col != null)
                    {
                        DisplayUserCollectionDetails(col);
                    }

                    break;
                case CollectionType.Server:
                    var serverCollection = _serverCollections.Find(c => c.ID == collectionID);

                    if (serverCollection != null)
                    {
                        DisplayServerCollectionDetails(serverCollection);
                    }

                    break;
            }
        }

        /// <summary>
        /// Rebuilds the installed list in LargeIcon view. Activated collections go into the
        /// "activecollections" group and the rest into "inactivecollections". ImageKey reuses the
        /// ID under which InitializeCollections stored each logo.
        /// </summary>
        private void UpdateCollectionsListView()
        {
            ShowWaitPanel();

            collectionsListView.BeginUpdate();
            InitializeCollectionListView(collectionsListView);

            collectionsListView.View = View.LargeIcon;

            foreach (var s in _collections)
            {
                var item = new ListViewItem()
                {
                    Text = s.Name,
                    Tag = s.ID,
                    ImageKey = s.ID.ToString(),
                    Checked = s.Enabled,
                    Group = s.Activated
                        ? collectionsListView.Groups["activecollections"]
                        : collectionsListView.Groups["inactivecollections"]
                };

                collectionsListView.Items.Add(item);
            }

            collectionsListView.EndUpdate();

            if (collectionsListView.Items.Count > 0)
            {
                // Selecting the first item shows its details through the selection handler; an
                // empty list gets an explanatory message instead.
                collectionsListView.Items[0].Selected = true;
            }
            else
            {
                DisplayDetail("", "No Style Collections Installed", "Click on the 'Download More' tab to view available collections for download.");
            }

            HideWaitPanel();
        }

        /// <summary>
        /// Rebuilds the catalog list from entries not yet installed, all in the
        /// "availablecollections" group. ImageKey is the ID that UpdateServerCollectionImages used
        /// for the logo, so an entry whose logo could not be fetched shows no image.
        /// </summary>
        private void UpdateServerCollectionsListView()
        {
            ShowWaitPanel();

            serverCollectionsListView.BeginUpdate();
            InitializeCollectionListView(serverCollectionsListView);

            serverCollectionsListView.View = View.LargeIcon;

            foreach (var s in _serverCollections)
            {
                if (s.Installed) continue;

                var item = new ListViewItem()
                {
                    Text = s.Name,
                    Tag = s.ID,
                    ImageKey = s.ID.ToString(),
                    Group = serverCollectionsListView.Groups["availablecollections"]
                };

                serverCollectionsListView.Items.Add(item);
            }

            if (serverCollectionsListView.Items.Count > 0)
            {
                serverCollectionsListView.Items[0].Selected = true;
            }

            serverCollectionsListView.EndUpdate();

            HideWaitPanel();
        }

        /// <summary>
        /// Builds the catalog entry's page. The logo is shown only when a path is set, and Author,
        /// Created, License and Price lines appear only when they have values. The download button
        /// calls DownloadStyleCollectionFile through window.external with the full URL, the bare
        /// file name and the ID, in that order.
        /// </summary>
        private void DisplayServerCollectionDetails(ServerCollection serverCollection)
        {
            string section = string.Empty;

            string name = serverCollection.Name;

            if (!string.IsNullOrWhiteSpace(serverCollection.LogoPath))
            {
                section =
                    string.Format(
                        HtmlLogoTemplate,
                        serverCollection.LogoPath);
            }

            var content = "<br />" + serverCollection.Description + "<br />";

            if (!string.IsNullOrWhiteSpace(serverCollection.Author))
            {
                content = content + "<br /><b>Author:</b> " + serverCollection.Author;
            }

            // DateTime.MinValue marks a missing upload date, as set by
            // InitializeServerCollections.
            if (serverCollection.UploadDate != DateTime.MinValue)
            {
                if (!string.IsNullOrWhiteSpace(serverCollection.UploadDate.ToString()))
                {
                    content = content + "<br /><b>Created:</b> " + serverCollection.UploadDate.ToShortDateString();
                }
            }

            if (!string.IsNullOrWhiteSpace(serverCollection.License))
            {
                content = content + "<br /><b>License:</b> " + serverCollection.License;
            }

            if (!string.IsNullOrWhiteSpace(serverCollection.Price))
            {
                content = content + "<br /><b>Price:</b> " + serverCollection.Price;
            }

            if (!string.IsNullOrWhiteSpace(serverCollection.LatestVersion.ToString()))
            {
                content = content + "<br /><b>Version:</b> " + serverCollection.LatestVersion;
            }

            // The download button's images are built by appending directly to _zipsurl.
            content = content + "<br /><br /><center><a href=\"javascript:window.external.DownloadStyleCollectionFile('" + serverCollection.FullPathFileName + "','" + serverCollection.FileName + "','" + serverCollection.ID + "')\"><img src=\"" + _zipsurl + @"download/StyleCollections/Images/" + "download.png\" oversrc=\"" + _zipsurl + @"download/StyleCollections/Images/" + "downloadOver.png\" offsrc=\"" + _zipsurl + @"download/StyleCollections/Images/" + "download.png\" onmouseover=\"this.src=this.oversrc\" onmouseout=\"this.src=this.offsrc\" border=\"0\" style=\"width:90px\" /></a></center>";

            DisplayDetail(section, name, content);
        }

        private void DisplayUserCollectionDetails(StyleCollection col)
        {
            string section = string.Empty;

            string name = col.Name;
            string content = "<br />";

            // This inline image is passed twice, as both the normal and the mouse-out image of the
            // uninstall button. The second inline image is the hover image.
            string blank = "data:image/png;base64,iVBORw0KGgoAAAANSUhEUgAAADAAAAAwCAYAAABXAvmHAAAL6UlEQVR4nO2Ze5AdVZ3Hv+ec7tu3+/a988g8Qh6TRBSGwCoSKoEK66K4WBA1cbMKGxiiCLFkhQXErS2iUOiCZFcLEQELcUFltRY2icAkMSTmQRIyAWaSyfsxczPvzMyd++zb7+5z9o87QQhkMo8Eaqv8Vt0/7q3u3/l++ne6f7/7a+Cv+mhFTv3BfHvXAkKxKOjpiYIxEQb8eOB4r1TfcGPzR2EQAJJLl14ox9TPIpOaH03EZ3QcbuNe4K+f/8auH78D4O5uruaCP+N1HF3kHNyN0DIhqRqk8ipI8XL0Zotrb/rF0/e2tCePfBimjy5erCuTa5ZEdPWbaoU21zVyyB5px9FDSazp6VvzJ8N8vpvztQQARNfxK7xU/6rC9j+fZx3eB0IJWFQFjUZBI1EQiUHXE2CS6j+6bvNDDzauffhcGT9y/fU1rCx+T/yCjy3T62orhWdjsGUvDm5vxoudPStXW9bzBvA2gH4AIAu/cO2cP/7Hv781sOp3xB3sB4vGQGQJTI2BqhqIHAGhBOAcsuBIKArePNzRctcrr926q7u79Wyab2+4abk2a/q/6rOmJSKajGyyA8c3bsefdh9o/q9M7slu8A0Aet59jnTtvHmLcGA3CYdSiOhxcCqBKlFQVQVVYwCjIISAhCHCMEDWdXF5XdVlG25euOfR15vvfWTHzscmajx5221fUcpj/6nV1Z4f1RWE3EXntt1oWb/VfKaj6+lNvvcbAG0AnFPPJTFNq3nshq+u+sLUqvmasIFIBFBUEFUDURQQUBAeAEEAwUMg8EF8H8w1EbMcrNp3fOWyLW/cmrXtwliNH7vllslyVHoiVlv2j7ICyLIMy+M4vnMPGpta3noik1mRBTYDyJwuBvN933x1T+uLxy3fmlU1+bJqRYlG4hpYTAcoBSEAeAgRckCEQBhC+B6468IxC5hTFp193XnnLTmcs7Z2FI3+0Zpvb2j4uhpjr2pqcJlkZkB5iFRvCq3rt+Nnb+/91TNFY7kDbAFgjxTnPY/RmKp9atncOd+9efYFDTPraqHUVEEIgdBxwH0f8H3A9yAcC8IwwIt5oGhAC1xwFg+WNh1aurqz8/cjXvWlSyfLCJ9VRH4BMzNghACxOHr6smg60DXwk/6Bh4/x8CUM36RnEnv3Fz/wB5o6u1a/1t75JjPs6VMcd4auSJAUBSJwwV0PcCwIywQ3DQjLhLCKcA0D1EjRf5havbgolOybmeyuD1osuWzZItlJr1f79n1K9CbBghBOECKZTOGlQ907f5gavGtAiEaMsGVGBDipnGO3bezs+t+3evq7ynPFi6pdu1JVGJjgEKaJsFiAsE2IogHh2BCOhcA0INInsKC27DpVr3E2pYZ2vDtmW8OSp3i6/Sd8/3ZVDJyAQgQKLseRfhe/6kn/4Zf5/L8FwE4A3mjNnxZgWF6vaTav6uxe3TGQ8aYY5qcrhR+RSQjYRYQFA8K2SiC2DTgWfMdBvpDG/IrY57V4DbYOpbcmGxrq7/zkhVvMZPP1xYN7QDwfkkQx5BIcMKLeiiFjxVqz+CiAY2MxflLvayVOpwopMvebU2qX/9O0SV+eWi5BCh34pgU+DBF6Hjwu4IUBAs6hVk/Fkfis//lYdfx662BT3BvMgkmALAGGiOKAHx/6abZwf9J3VwFIj8f8mABO6hI1dtMdtRU/uLaSXZiADW4ZcAMOj3N4oYDHOXzBEXIgGtNhey5C2weTACGADI/iIMqSjwxlvpcP/Q0AjPGaB0beQh+owcDftyZnrEw5NFIn2Dyde+DcLwFwAZ9zhAIIAXiOB845KAMCAaS4hhautz4ylL6zyIPNAMyJmB8XwLCK+x173YZi0KQzvb6KYAoXHgIh3jEvAIACggBEAH2hik2++uefZTL3eoJvAxBM1PxEAAAABg/bN5rWH7qCqHN1uf4Z+Db1UdoqAsMQw0ro5eHjOW/5kO+un5DjU0TPQozi1XM+7ejTp8HjJfOgFIRSlMo4wDmghgZ76qKpK2o1fdJZWPMdjfkmPlV9Sxt+6WaT3+rduwuCExBZBqUU8nAHGwYBeOgjcDmqyuM4ps/YurB5/9VnwTuACWyh7rv/Jfadi+sbMx0tNwwdaAGVFDBNh6pqiGoaOFEQV6PQohIYlcCogFW0MUP2Z1aVTzlvSybb+JEBHL99WSV38pvzB7ddVew4BlmLQ47piOoa4mUJpC2Cdb3mnn4Hzt9UlZWrigQiAAgO0yziM5P0y3uJfuyAYez70AHalyypI8zfZhzYdrHV0wUW0xFRNSgxDfFEAgUb2NGTT35/IHX7esP89QyhzKufVDZF00qFgIchrGIWf1dTc92rBf+3Bd8bcxs+boD2m2+uowrfaRxummH1dYNFVUQUBXI0ingiDsOjaOrIpO/vG/i2C7FRAKn1BWNlTcAu/WRNxcdVVYbgAp4fQBeOfEHl5EtWpzIvfCgAyVtvnU5lf0exrWWac6IPVJbBZAlSJIJYTIUVUhzsLNg/6B24M8XDRgw/5wVgbzSKq2WT119eW3mRGpUQcgHLdTFbj5yfpnp/q2GMe+IxKoDeu++uCt3CG1bn3hleagCUEFBGwZiEaESCTxg6B338qHdg+RHfewHvr7D+dtN6UbXFJZdXVcyWIwShADzXwpWVlZ9fk3NeyPt+fjwAo6oDvJheZ/UdmuVlhkAIA5EYCGWQGEXIgf6hAL/oSz+523Wewwi9zcP9g1/9XVtqHWUaND2OUJKRCHLRB6ZPfmo85oFRZODobUtfCVNtn3WHBgAhQDgHIQSMlrKQsRheGrLX/r6Q/z6AvjPF21QwG+tl7ZpLKuNTBeGwbAuzY5FPHPIi+9os69BYAUbMQOs3bnmE5bq+ZKX6AR4CIQcIASEUTKIwHKApGxx9MpN5EEDHaBbkEPl/Pta1ePMJsyOhxhBVFHh2Dt+rjY9runHaDPTd990vxgo9Txl9HeCeAwTDLRohkCiBEwJdeRY8kMreWeThhrEsGkIUtmfNLQsmVd1So0F2TBM1jJdloDutprnjzBH+og/MwN/OnFVTYaZ+aw52grsu4A2PVFDqPUIABUvCs9nikycCb91YFjyp/tBrveNw1+0FT4EeVRA6BXynSrm/XI7UjCXOB2bg5S9f99+RXOelRjYHEQTg4i99pUQB2yN4PRPufSaXvQ/AifEAAECv5+0TiJRfU6FdEdgGymmoWDQhmorFjaON8b4MrLziikXTFX+haeRBpZNPHAKCEq3PgbTN8Otc/qcoTcsmpCd6++55LUea9aiK0C3ixjJ2hy7J1eMGuOr8aY95dh6cMoAygDAQQko3LwUsV0Jjzn4l6btrJmr+pO7pOPH1TlFmyYRgBgz9S4nYt8YFsG/u3Bt5jM0M/QBUkkFoaS4KEDAC+Jygy0TxN7nc45jAH/FT1e/a+3/YX7yPxqcikFXcVKHePi4ApUJfQiUAjAGMlQAoGc4AILiMzQVrncV509kyf1Krh9JPv2xJmykpw8WaWjdP0xaPCaC1vr5GjseuAhEgrFRpKaEgGN4+IOBCwkHXex2AdbYBAOCh7r47Bj3hKQHFwkSiYUwAiiRVMFWpoEwCqARCGTB89QkBCKOwghBHHWfM1XK06rHtw88axR9HQHClqvy9QmntqAG2Wk4sygNAkoYzQN+1hSgoofAFEAjhnysAAHg+m3u8L6qaHyfQ6mX5ylEDPJdNE12NlLaNJJU+tATCKAWnDA5nYUhGHndPVEXLzv7csH+U0DTMV6OfGzWAFoR5EnBAoiBMAmFSqQ4QCkliCEUE+w1nb0Hw4+cSAACebTu24gVB9lwaiVxzpmPfAdhkFNqSA+mDih+CypHSNmISJEmCkBgMC2jMFV4CMHRO3Q/rwbb2hjW20whAG+m497QSR9O53gWJ2I2R6jIQLkqvkyCQy/vY1JPd/1wu+yDGMLufiKwwHDzieTtwhjc07wFIOs4Ra6igzSFkvqRHEYYhcukimjuzuYf6B+6yhXjjnLp+v8Y3fvyKqj3w4sy6gZc/Mct9oKp61yTGvgZAP7vezo5OO5mTgNkRkMkWRDeAXpyj4vVX/X/X/wHAxMYbu853gQAAAABJRU5ErkJggg==";

            // Uninstall Button
            string uninstallButton = string.Format(@"<a style=""float:right"" href=""javascript:window.external.RemoveStyleFile('{3}', '{4}')""><img src=""{0}"" width=""16px"" oversrc=""{1}"" offsrc=""{2}"" onmouseover=""this.src=this.oversrc"" onmouseout=""this.src=this.offsrc"" border=""0"" /></a>",
                blank,
                @"data:image/png;base64,iVBORw0KGgoAAAANSUhEUgAAADAAAAAwCAYAAABXAvmHAAAAAXNSR0IArs4c6QAAAARnQU1BAACxjwv8YQUAAAAgY0hSTQAAeiYAAICEAAD6AAAAgOgAAHUwAADqYAAAOpgAABdwnLpRPAAAABh0RVh0U29mdHdhcmUAUGFpbnQuTkVUIHYzLjM2qefiJQAACJBJREFUaEPtWWtwlNUZfvqjM1ZtO6Wa4kzVdsaOnY6VaW07TO34Q6e5EDK7EEjiEnKDJIRAMLYUAcVQDJpSBDPWxjgWm6ihXCSJhAqVCpqKBLkKVQuEmzDteEkjiZTr2+c5+y2zBGSzu9m0zpiZZ77dfOe853mv5z1ngc///s8sYPbTdOIp+88NjXb62w124sa51nXdbf9LmvYcbrZmTLI/oNFW4FV7CBusCjMv4GR2x7VmP1tlPUlmHTDbQGwm3iWOXWG2B22zy3DzYCliT+Jqa0GJrcdm20YOG4l62OlKWPNYrJ6UijHpybjS8THzDzcbfsze5sdVRAux1pu0ic8thN7txamOWsxOpBK2GEm2BA/b3/ChHfmC2X6uuxx2dhqsyY8VWckYmZaMoec51C3EbWa3n+OEIPk/Ey8T+i7N3yL2eM9dnkdasLVqAoYNtCLWiNnWjm47+kWzrivNtnK9GtgbOXizJBmFJP7Ni9bsbMc8+4CDZfW/EOuJdo+8rP4PZ3mzdzxFpMR24hXYa3NRORBK2DKMsnXY59Z4jzhCtMK6y9GzIB0LSPwW4opLrjXGj6QjTWi3V8NCRpYX+U4P+zwF/s6nFJBlXg96qmcRVgR8+EositizGMqkXG6vUZbyToZR3i2GbcpBRyAZmSQ+JKJsDrq6bhbd14IuJ0whc8jDQT6lgBTS/3d4iyjJXySaiTocrMnHDyIuFDaA4VJgL3C9NZwf8v4y2Ll7YXUZqCen70cjz40d48OwddVocLkgK8uVhwmFUYi8ElpKamEuyNLmqoM9jdP1xQhEWpQlcSixmtY3Vprg3OeIBbDDBfhnRSqmXpCkkQRe6n1ZNtJ2VWMj3RtMZOXAbiJEXhVK7/5I/I74DTGfoOvbJqPi09bkHL89w+ryCMfO9ub8ls9fwV7Jxuujk/Fzkv9yLJwvmqOwqhqP0g+rmVx/4iKqSiqp64iVRCPxBLGQmEfMJFijucnY1krM6CuQ45+wx/m+gphI3EP8kpgEa8zE81zv1gEh3lcIBV//ZAEesWr0OFcr5vUMkSdhm+WRLwsSsgdY+irwoNtjGvFda8Bu7pxmBUQhURJUoicfJx/yoVprJIR8uNDACPxk/US0OCIMFWf5X3uWlzUne+SL+ZxA3Ac7U42ljPGPnbUDRB5RFFSiMxfvl6ejmOS/nnDy4QtM92HcgRK8I4IOCom+5EVS1i4npFCu9z2fSo2H7RqP/TlpGD1g8R6tBbjwdQ3ZqHWhoJAp9YjK8goRkRdI1kjafebzBL9vGocdo1NxF2V8Kdp1B3z8hBFI2ZmLLS4svNA4Tz6khEe+m15ozcbLI1MwfMCJxCNQ1epRPx6wMpw5T15W7wu+n+ZHdjxrJWzutnmYzn3gjEtSEVcYhUJJ3xVKCreZOFjgH+SkjaQ1S2qdq+9eaaQngsk71XsqP1T3pQT/d2omNkSSOSjv2UpcxQ1urT3sxb+SWeVyOqF9QZuUqtQMgr28S3Z5iGM6ylE3KCQ/tSVYjiG2FFttjkd+ikdc39UmkPQbAWzfV4gDbt/Q/9mkuWqlpKZiSwoi900JUZK9zA0kv1e7rYvzEHkR1eY2F/Z2AfbzuHf7yGR8b28Rq5RaDe3Y8oqUULmdgd5i/yUOKAlh7QllSyDyR51VFdfawGRZNWbsJtXQHZqAD7JSkBHiQUWG7CzAS84zCjeFmJTgBvh+JdYmku8Fskn8erbPh9kT2flEVWyzkwxZuLsEn5SkIa/vJsXvV23MxUqnhLpWeULKswFsKkRpwpVgwl5DBTpd2yyLq30QeX1Wwj7Igwgrz6wMTL9ce9Cex9OXFFBIyRNK+lk4UerHjQlVgpbfYo9yMVWVX3jE1TqLhP5H8rWj8DjJXxOJyK4irHFKMFecJ+jBo1PRFmlezO9JvtUdWpS06vm1aAgqkaztq3PQRvLf6s8izImvHi1Hhwsnes6dIejFxwIY3Z/5UY2xJsx3Rz4lrRJV8S6rhyzPMNqdi3dJ/kfRCPaz//94GkuslJAHpUQlDkUjI+JYnrxGsuoEy9/9hKwtBQR9phd6i3C6aERs/U1hGobRKL0uH5RPDM2luRef5CISvdSA+SW8HVuFj0znVYVOyPLhCrCKPDYKi2n9mK5UtG5VJgJOvgyi9uMedN+djqSYSIdP4o1Bs7sxUKIpdMKt77l82zjsJPmb4l1sTSEWOSWkAD2xLh81ccn8ZA5vDngX6ayvmq9EU/KGrM/nOfY1PA7mxbVQ2OR/T8WbrrqpX6rA8bEjcG3MsnlVcsDFvsqmdk4lsGq9vCDr00qtOWgZyLNsYQZu4Z7S6zZI7jENObg/JgWYrDnuvudpopbgxaoLIykg8rR+10Qcz0zFnTEtcJlJ9QGUOS/TE2fLYqxIbMZa3bXJM4Rqv/obVQnlgbcHvJCFZbR+8F5+gP/em4K/uj2GSlT5kRmVeLouiTX/I3dPqUur33t5IAVURqUABfMeZ0pUgqMYXOzjHVIFTipMt+ehOYqpvIC6lz/jiPhqQhdXqkLKA+0DqhJSgoLzUnBXVIKjHNxWiCq3L5Si15+Kb/R7+uFJ+KG763yJWEo8RegCS32LDiRSggnGK+87+i00hoFj/fgaC0aPKtJ9GfD3W8TcbP5So9vm0MXtEn5WImu7VyViOT07BWeyU/DjfguNceDKyZihTvfFLNT2W8SCTNxkz5OofqHR9bpKqe4/VYkURvTCznxs60/H2e9FLzOwsxLbj+RiT1SybBH2uBAKzwMdE+UFVodqX5+fNqOSHt3g8dwb6jJRE1XFW5gNnyufCiNdoSuM5AWG0I48vEVh34mORnyjY7p+bL0bNe7k1URoP6D1jxWjKzcNvvjoDOLseh/mHC/Bv06V4+SmADaTfJauEAeRQvxLZfBKJDMZdypsoorD+Jf+XMJnygL/Bd3hmiVClDzHAAAAAElFTkSuQmCC",
                blank,
                col.FileName.Replace(@"\", @"\\"),
                col.ID);

            // The uninstall button is emitted only together with the logo, so a collection without
            // LogoFileRuntime shows neither.
            if (!string.IsNullOrWhiteSpace(col.LogoFileRuntime))
            { section = section + uninstallButton + string.Format(HtmlLogoTemplate, col.LogoFileRuntime); }

            // Verify File Is installed
            if (Path.GetDirectoryName(col.FileName) != Path.GetDirectoryName(StyleGuardSystem.StylesPath))
            {
                // A collection file outside the styles folder, such as one opened from a start-up
                // argument, is checked against a same-named file in the styles folder. If there is
                // none, the page offers InstallCollection.
                if (File.Exists(Path.Combine(StyleGuardSystem.StylesPath, Path.GetFileName(col.FileName))))
                {
                    var installInfo = "A version of this collection is already installed.";
                    content = content + "<br /><div style='background-color: #FFE5E8; border: 2px solid FFA8B0; padding: 10px; font-weight:bold; text-align:center'>" + installInfo + "</div><br /><br />";
                }
                else
                {
                    var installInfo = "This collection is not installed. To install this collection, click <a href=\"javascript:window.external.InstallCollection('" + col.ID + "')\">here</a>";
                    content = content + "<br /><div style='background-color: #FFE5E8; border: 2px solid FFA8B0; padding: 10px; font-weight:bold; text-align:center'>" + installInfo + "</div><br /><br />";
                }
            }
            else if (!col.Activated)
            {
                string activationInfo;

                // When running under Outlook, no activation link is given and the user is directed
                // to another Office application.
                if (ApplicationType.Outlook == Core.Settings.CurrentAppType)
                {
                    activationInfo = "<div style='text-align:left;'>This collection requires additional action to be viewable in this browser.</br></br>Start the appropriate Microsoft Office application and click on the &quot;Browse Collections&quot; button on the StyleGuard ribbon to activate this style collection.</div>";
                }
                else
                {
                    // A collection counts as expired when ExpirationDate is set and earlier than
                    // UtcNow; DateTime.MinValue means no expiry. Both texts link to
                    // ActivateCollection.
                    var emphasizedText = col.ExpirationDate != DateTime.MinValue && col.ExpirationDate < DateTime.UtcNow
                                             ? "This collection has expired and needs to be renewed. Contact the publisher to renew your collection. If you have a new activation code click "
                                             : "This collection has not been activated. To activate this collection, click ";
                    activationInfo = emphasizedText + "<a href=\"javascript:window.external.ActivateCollection('" + col.ID.ToString() + "')\">here</a>";
                }

                content = content + "<br /><div style='background-color: #FFE5E8; border: 2px solid FFA8B0; padding: 10px; font-weight:bold; text-align:center'>" + activationInfo + "</div><br /><br />";
            }
            else if ((_serverCollections) != null)
            {
                // This can block the UI thread for up to about 4 seconds under a wait cursor while
                // the catalog is still loading.
                WaitForServerCollectionIfNotReady(true);

                // A load that failed meanwhile has dropped the list
                var upgrade = _serverCollections?.Find(c => c.ID == col.ID);

                // The installed version gets ".0" appended before comparison. For example, "1.2"
                // becomes 1.2.0, which is lower than a catalog version of 1.3, so the update link
                // is shown.
                if ((upgrade != null) && (new Version(col.Version + ".0") < upgrade.LatestVersion))
                {
                    var installInfo = "There is a new version of this collection. To download the latest version, click <a href=\"javascript:window.external.UpdateStyleFile('" + upgrade.FullPathFileName + "','" + upgrade.FileName + "','" + upgrade.ID + "')\">here</a>";
                    content = content + "<br /><div style='background-color: #FFE5E8; border: 2px solid FFA8B0; padding: 10px; font-weight:bold; text-align:center'>" + installInfo + "</div><br /><br />";
                }
            }

            content = content + col.Description + "<br />";

            if (col.ExpirationDate != DateTime.MinValue)
            {
                // ToLocalTime treats an ExpirationDate with unspecified kind as UTC.
                content = content + "<br />Expires on: " + col.ExpirationDate.ToLocalTime().ToShortDateString();
            }

            if (!string.IsNullOrEmpty(col.Version))
            {
                // For example, a stored version of "2.1" is shown as "2.1.0".
                content = content + "<br />Version: " + col.Version + ".0";
            }

            if (!string.IsNullOrEmpty(col.Author))
            {
                content = content + "<br />Publisher: <a target='blank' href='" + col.PurchaseURL + "'>" + col.Author + "</a>";
            }

            if (!string.IsNullOrEmpty(col.Copyright))
            {
                content = content + "<div style='margin-top: 15px;font-size: 11px; color: #888; background-color: #eee; text-align: center; padding: 4px'>" + col.Copyright + "</div>";
            }

            DisplayDetail(section, name, content);
        }

        #region " Activation Code "

        /// <summary>
        /// Validates the ID, builds the token URL and either opens it in the detail browser or,
        /// when useNoProxyActivation is set, runs the no-proxy dialog at once. Only collections in
        /// _collections can be activated. The browser path finishes in
        /// DetailWebBrowser_DocumentCompleted.
        /// </summary>
        public void ActivateCollection(string idCollection, bool useNoProxyActivation = false)
        {
            try
            {
                Guid collectionID;
                if ((string.IsNullOrWhiteSpace(idCollection)) || (!Guid.TryParse(idCollection, out collectionID)))
                {
                    throw new ArgumentException("Invalid collection ID");
                }

                var activeMessage = _collections.Find(c => c.ID == collectionID);

                if (activeMessage == null)
                {
                    throw new Exception("Collection not found.");
                }

                // UsePreviousBrowserCode picks the server URL that matches the token format
                // BuildActivationToken will use.
                var serverUrl = UsePreviousBrowserCode ? Properties.Settings.Default.StyleGuard_Browser_ActivationServer_URLReference : Properties.Settings.Default.StyleGuard_Browser_ActivationServer_URLReference2;
                var token = BuildActivationToken(idCollection);

                // The token is URL-encoded so that it survives intact as a query value.
                tokenUrl = serverUrl + "?token=" + HttpUtility.UrlEncode(token);

                if (useNoProxyActivation)
                {
                    ExecuteNoProxyActivation(tokenUrl);
                }
                else
                {
                    // The handler is attached after navigation starts. It is detached only on the
                    // no-proxy fallback branch.
                    detailBrowser.Navigate(tokenUrl);
                    detailBrowser.DocumentCompleted += DetailWebBrowser_DocumentCompleted;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unable to activate collection: " + ex.Message, MessageBoxErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// In the previous mode the token is "collectionID|machineName". Otherwise it is key=value
        /// pairs joined by "|", for example "CID=…|MN=…|AT=…|AV=…|OS=…|UN=…|UDM=…|VER=…". The
        /// string is passed through RijndaelAlgorithm.Encrypt before it is returned.
        /// </summary>
        private string BuildActivationToken(string collectionID)
        {
            string token = string.Empty;

            string machineName = Environment.MachineName;

            AddArgument addArg = (ref String result, String key, String value) =>
            {
                // A separator is added only when the result already has content, so the first pair
                // has none.
                if (!String.IsNullOrEmpty(result)) result += "|";
                result += key + "=" + value;
            };

            if (UsePreviousBrowserCode)
            {
                token = collectionID + "|" + machineName;
            }
            else  // New Browser - includes additional info
            {
                // The invariant culture keeps the application version's text the same on every
                // system locale.
                String moAppVersion = Core.Settings.CurrentAppVersion
                                       .ToString(CultureInfo.InvariantCulture);

                addArg(ref token, "CID", collectionID);
                addArg(ref token, "MN", machineName);
                addArg(ref token, "AT", Core.Settings.CurrentAppType.ToString());
                addArg(ref token, "AV", moAppVersion);
                addArg(ref token, "OS", StyleGuardSystem.GetOSName() + " (" + StyleGuardSystem.GetOSArchitecture() + " - Version: " + StyleGuardSystem.GetOSVersion() + ")");
                addArg(ref token, "UN", StyleGuardSystem.UserName);
                addArg(ref token, "UDM", StyleGuardSystem.UserDomain);
                addArg(ref token, "VER", StyleGuardSystem.StyleGuardVersion);
            }

            return RijndaelAlgorithm.Encrypt(token);
        }

        /// <summary>
        /// Handles each page load in the detail browser while subscribed. The results page carries
        /// the encrypted answer in the element "ResultActivationToken". Any other page except the
        /// activation form counts as the server being unreachable, and the user is sent to the
        /// no-proxy dialog. On other loads the result is empty, and ProcessActivationResults
        /// returns at once.
        /// </summary>
        private void DetailWebBrowser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            try
            {
                string serialized = String.Empty;

                if (detailBrowser.Document.Title == "Styleguard Activation Results")
                {
                    serialized = detailBrowser.Document.GetElementById("ResultActivationToken")
                                              .GetAttribute("Value");
                }
                else
                {
                    // The fallback runs only while tokenUrl is set. tokenUrl is cleared
                    // afterwards, so later loads of the detail pane, including the message just
                    // written, do not open the dialog again.
                    if ((tokenUrl != null) && (detailBrowser.Document.Title != "Styleguard Activation"))
                    {
                        detailBrowser.DocumentCompleted -= DetailWebBrowser_DocumentCompleted;
                        DisplayDetail("", "No Internet Service Avaliable", "Use the following displayed dialog to send and copy the result of the URL via an internet connection. If you have any issues or problems please contact StyleGuard support at support@vendor.example.");

                        serialized = GetNoProxyActivationData(tokenUrl);
                    }

                    tokenUrl = null;
                }

                ProcessActivationResults(serialized);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error activating collection: " + ex.Message, MessageBoxErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Decrypts the answer and splits it on "|" into collection ID, expiry date, activation
        /// parameter, machine name and activation time. A blank answer does nothing. An answer with
        /// fewer than five fields throws and ends in the catch below.
        /// </summary>
        private void ProcessActivationResults(String activationData)
        {
            StyleGuardTrace.Log(StyleGuardTraceType.Informational, "ProcessActivationResults: started ...", null);

            if (string.IsNullOrWhiteSpace(activationData)) return;

            try
            {
                activationData = RijndaelAlgorithm.Decrypt(activationData);

                string colid = activationData.Split('|')[0];
                string date = activationData.Split('|')[1];
                string act = activationData.Split('|')[2];
                string machine = activationData.Split('|')[3];
                string dnd = activationData.Split('|')[4]; // Date when activation took place.

                // The answer must name this machine.
                if (machine != Environment.MachineName)
                {
                    MessageBox.Show("An error occurred activating the collection. Invalid response returned from the server.", MessageBoxErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                DateTime actdnd = DateTime.MinValue;
                var provider = CultureInfo.CreateSpecificCulture("en-US");

                if (dnd != null)
                {
                    try
                    {
                        // The activation time must parse as "M/d/yyyy h:mm:ss tt" and is extended
                        // by MaxDelayInHours (4). An answer stamped 13:00 is therefore accepted
                        // until 17:00 UTC. If parsing fails, actdnd stays DateTime.MinValue and
                        // the check below always rejects the answer.
                        actdnd = DateTime.ParseExact(dnd, "M/d/yyyy h:mm:ss tt", CultureInfo.InvariantCulture).AddHours(MaxDelayInHours);
                    }
                    catch (Exception dndException)
                    {
                        MessageBox.Show("Please email a screen shot of this message to support@vendor.example.\n\n" +
                            "Error in activation date:\n   Activation Date: " + dnd + "\n   Expiration Date: " + date + "\n   Current date: " + DateTime.UtcNow + "\n\n" + dndException.Message,
                            MessageBoxErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }

                if (DateTime.UtcNow > actdnd)
                {
                    MessageBox.Show("An error occurred activating the collection. " +
                                    "Please verify that your system has the correct date and time. " +
                                    "If problem persists, please email " +
                                    "a screen shot of this message to support@vendor.example.\n\n" +
                                    "Error in activation date:\n   Activation Date: " + dnd +
                                    "\n   Expiration Date: " + date +
                                    "\n   Current date: " + DateTime.UtcNow,
                                    MessageBoxErrorTitle,
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Error);

                    return;
                }

                DateTime dt = DateTime.MinValue;

                try
                {
                    // An expiry that does not parse is reported, then applied as
                    // DateTime.MinValue, which the detail page treats as "no expiry".
                    dt = DateTime.ParseExact(date, "M/d/yyyy", CultureInfo.InvariantCulture);
                }
                catch (Exception dtException)
                {
                    MessageBox.Show(string.Format("Please send a screen shot of this message to support@vendor.example.\n\nError in expiration date: {0}\n\nActivation Date: {1}.\nExpiration Date: {2}.\nToday's date (long): {3}.\nToday's date (short): {4}.",
                        dnd, date, DateTime.Now, DateTime.Now.ToShortDateString(), dtException.Message),
                        MessageBoxErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }

                // An ID that does not match any loaded collection leaves everything unchanged and
                // shows no message.
                var col = _collections.Find(c => c.ID.ToString() == colid);

                if (col != null)
                {
                    col.ExpirationDate = dt;
                    // The collection receives the parameter in upper case, while the registry
                    // value written below keeps the case the server sent. That value is keyed by
                    // the collection file name without its folder.
                    col.ActivationParameter = act.ToUpper();

                    StyleGuardTrace.Log(StyleGuardTraceType.Informational, String.Format("ProcessActivationResults: -->{0}<-- activated. Expiration date = {1}", col.FileName, dt), null);

                    col.Activate();

                    //  Store Activation In Registry
                    StyleGuardSystem.SetRegistryValue(new FileInfo(col.FileName).Name, act);

                    MessageBox.Show(string.Format("The collection '{0}' has been activated.", col.Name),
                                    MessageBoxTitle,
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Information);

                    // Reloading the collections and re-checking the collections button moves the
                    // collection into the activated group.
                    InitializeCollections(null, true, true);
                    ToggleCollectionTabView(collectionsRadioButton);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error in activating collection: " + ex.Message, MessageBoxErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// The parameter is only checked for blank. The dialog URL comes from the tokenUrl field
        /// with "&amp;website=true" added, so tokenUrl must still be set. The dialog is modal, and
        /// whatever it returns, possibly empty, is handed to ProcessActivationResults by the
        /// callers.
        /// </summary>
        private String GetNoProxyActivationData(String tokenUrlData)
        {
            if (string.IsNullOrWhiteSpace(tokenUrlData))
            {
                throw new ArgumentNullException("Invalid processing data detected");
            }

            var noProxyEntry = new NoProxy
            {
                TokenUrl = tokenUrl + "&website=true"
            };


            noProxyEntry.ShowDialog();

            return noProxyEntry.ResultsToken;
        }

        #endregion
    }
}
