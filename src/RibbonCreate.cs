/*
 * Builds the add-in's Revit ribbon by finding or creating a tab and named panels on it, then
 * adding push buttons described by ButtonCreationParameters. CreateButton runs the whole chain for
 * one button and makes sure the tab exists before panels on it are looked up or created. Each icon
 * is converted from a GDI bitmap to a WPF BitmapSource, and each button points Revit at a command
 * class inside this assembly.
 */
using Autodesk.Revit.UI;
using System.Windows.Media.Imaging;
using System.Collections.Generic;
using System;
using System.Reflection;
using System.Drawing;
using System.Windows.Interop;
using System.Windows;
using System.Runtime.InteropServices;
using Autodesk.Windows;

namespace DimentionLine
{
    /// <summary>
    /// Carries everything CreateButton needs for one button; the constructor never sets tabName, so
    /// every button goes on the default tab.
    /// </summary>
    class ButtonCreationParameters
    {
        public string tabName = "Torlavel";
        public string ribbonName = "Общие";
        public string PushButtonClassName;
        public string PushButtonName = "buttonName";
        public string PushButtonText = "buttonTxt";
        public string PushButtonToolTip = "toolTip";
        public System.Drawing.Bitmap image;
        public string PushButtonLongDescription = "description";

        public ButtonCreationParameters(string className, string RibbonName, System.Drawing.Bitmap img,
                                                string PBLongDescription, string PBText, string PBToolTip)
        {
            PushButtonClassName = className;
            ribbonName = RibbonName;
            // The button's internal name is the class name after the first dot, e.g.
            // "DimentionLine.DimentionsByWalls" gives "DimentionsByWalls"; with no dot IndexOf
            // returns -1, so the whole name is used.
            PushButtonName = className.Substring(className.IndexOf('.') + 1);
            PushButtonLongDescription = PBLongDescription;
            PushButtonText = PBText;
            PushButtonToolTip = PBToolTip;
            image = img;

        }
    }
    class RibbonCreate
    {       
        [DllImport("gdi32.dll")]
        static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// Scans the tabs already on the ribbon by title through the AdWindows ComponentManager; a
        /// match is made visible, and a new tab is created through the Revit API only when nothing
        /// matches.
        /// </summary>
        public static void CreateOBVATOTab(UIControlledApplication application, string tabName)
        {
            bool exists = false;
                foreach (RibbonTab myTab in ComponentManager.Ribbon.Tabs)
                {
                    if (myTab.Title == tabName)
                    {
                        myTab.IsVisible = true;
                        exists = true;

                    }
                }
            if (!exists)
                application.CreateRibbonTab(tabName);
        }
        /// <summary>
        /// For each name, reuses a panel of that name on the tab or creates one; the panels are not
        /// returned, so callers look them up again later, as CreateButton does.
        /// </summary>
        public static void CreateOBVATORibbonPanels(UIControlledApplication application, string TabName, List<string> ribNames)
        {
            foreach (string panelName in ribNames) 
            {
                Autodesk.Revit.UI.RibbonPanel ribbonPanel = null;

                    foreach (Autodesk.Revit.UI.RibbonPanel rp in application.GetRibbonPanels(TabName))
                    {
                        if (rp.Name == panelName)
                        {
                            ribbonPanel = rp;
                        }
                    }

                if (ribbonPanel == null)
                    ribbonPanel = application.CreateRibbonPanel(TabName, panelName);
            }
        }
        /// <summary>
        /// Создание кнопки
        /// </summary>
        /// <param name="application">UIControlledApplication</param>

        public static void CreateButton(UIControlledApplication application, ButtonCreationParameters creationParameters)
        {
            //Создание СТП вкладки, если еще нет
            CreateOBVATOTab(application, creationParameters.tabName);
            //Создание RibbonPanel к нужной вкладке, если еще нет
            Autodesk.Revit.UI.RibbonPanel ribbonPanel = null;

                // There is no break, so if two panels share the name the last one found is used.
                foreach (Autodesk.Revit.UI.RibbonPanel rp in application.GetRibbonPanels(creationParameters.tabName))
                {
                    if (rp.Name == creationParameters.ribbonName)
                    {
                        ribbonPanel = rp;
                    }
                }

            if (ribbonPanel == null)
                ribbonPanel = application.CreateRibbonPanel(creationParameters.tabName, creationParameters.ribbonName);
            //Конфигурация кнопки:
            //Добавление картинки
            BitmapSource bitmapSource = null;
            if (creationParameters.image != null)//если картинка не передана в параметрах, то просто пропускается этот блок
            {
                Bitmap bitmap = creationParameters.image;
                // GetHbitmap makes a new GDI bitmap that the caller owns, so it is released with
                // DeleteObject after conversion; otherwise each button would keep a GDI handle.
                IntPtr hBitmap = bitmap.GetHbitmap();
                bitmapSource =
                    Imaging.CreateBitmapSourceFromHBitmap(
                        hBitmap, IntPtr.Zero, Int32Rect.Empty,
                        BitmapSizeOptions.FromWidthAndHeight(bitmap.Width, bitmap.Height));
                DeleteObject(hBitmap);
            }
            //Добавление кнопки со всеми параметрами:
            string thisAssemblyPath =  Assembly.GetExecutingAssembly().Location;

            // When the button is clicked, Revit loads the class named by PushButtonClassName from
            // the assembly at thisAssemblyPath, so the name must be namespace-qualified and the
            // class must live in this assembly.
            PushButtonData pbData = new PushButtonData(
                creationParameters.PushButtonName, creationParameters.PushButtonText, thisAssemblyPath, creationParameters.PushButtonClassName);
            pbData.ToolTip = creationParameters.PushButtonToolTip;
            pbData.LongDescription = creationParameters.PushButtonLongDescription;
            
            if (bitmapSource != null) pbData.LargeImage = bitmapSource;
            //Добавление кнопки на ленту:
            ribbonPanel.AddItem(pbData);
        }
    }
}
