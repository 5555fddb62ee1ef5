/*
 * Revit add-in entry point that builds the ribbon when Revit starts. OnStartup first decides
 * whether the architecture tools are allowed: when CommonSettings.forExternalUse is set the check
 * is skipped and access stays granted, otherwise Access looks up the current Windows user in the
 * directory. It then creates the tab and the general panel, and adds the architecture panel with
 * its four buttons only when access is granted. The grid dimension button is always added to the
 * general panel. Access reads user accounts with their departments and grants rights when the
 * current user belongs to one of two departments.
 */
using Autodesk.Revit.UI;
using System.Collections.Generic;
using System.DirectoryServices;
using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.Creation;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace DimentionLine
{
    class StartClass : IExternalApplication
    {

        /// <summary>
        /// Nothing is held between startup and shutdown, so there is nothing to release.
        /// </summary>
        public Result OnShutdown(UIControlledApplication application)
        {
            return Result.Succeeded;
        }

        public Result OnStartup(UIControlledApplication application)
        {
            bool architectureAccess = true;
            // Access runs a directory query at every Revit start, so startup waits for it; when
            // external use is set, no query is made.
            if (!CommonSettings.forExternalUse) architectureAccess = Access();

            // The tab must exist before panels are looked up or created on it, and creating the
            // panels here puts the general panel before the architecture one.
            RibbonCreate.CreateOBVATOTab(application, "Torlavel");
            RibbonCreate.CreateOBVATORibbonPanels(application, "Torlavel", new List<string>() { "Общие" });
            if (architectureAccess)
                RibbonCreate.CreateOBVATORibbonPanels(application, "Torlavel", new List<string>() { "АР" });

            if (architectureAccess)
            {
                string description = "!!!В проект должно быть загружено семейство DimLine ";
                string btnText = "Размерные линии\nдля стен\nна основе линий";
                string btnToolTip = "Размерная линия из линии детализации\n!В первый раз в проекте работает долго\nт.к. создает необходимый для работы 3D вид!";

                //Создание кнопки для размеров по линиям
                ButtonCreationParameters BLine = new ButtonCreationParameters(
                                                                                "DimentionLine.CreateWallsDimentions",
                                                                                "АР",
                                                                                Properties.Resources.dimLineIco,
                                                                                description,
                                                                                btnText,
                                                                                btnToolTip);

                // Each class name passed in must name a command class in this assembly; the
                // button's internal name becomes the part after the dot, here
                // "CreateWallsDimentions", so the four buttons get distinct names.
                RibbonCreate.CreateButton(application, BLine);

                description = "Создает размеры для стен, выделенных на плане";
                btnText = "Размерные линии\nдля стен";
                btnToolTip = "Размерная линия из линии детализации\n!В первый раз в проекте работает долго\nт.к. создает необходимый для работы 3D вид!";

                //Создание кнопки для размеров по стенам
                ButtonCreationParameters DimForWalls = new ButtonCreationParameters(
                                                                                "DimentionLine.DimentionsByWalls",
                                                                                "АР",
                                                                                Properties.Resources.dimLineIco1,
                                                                                description,
                                                                                btnText,
                                                                                btnToolTip);

                RibbonCreate.CreateButton(application, DimForWalls);

                //Создание кнопки для сохранения настроек размеров

                description = "Сохранения параметров размеров на плане";
                btnText = "Сохранения параметров\nразмеров на плане";
                btnToolTip = "Текущие параметры размеров на виде будут записаны как параметры для восстановления";

                ButtonCreationParameters DimSave = new ButtonCreationParameters(
                                                                                "DimentionLine.SaveAnnotationParams",
                                                                                "АР",
                                                                                Properties.Resources.dimParamsSave,
                                                                                description,
                                                                                btnText,
                                                                                btnToolTip);

                RibbonCreate.CreateButton(application, DimSave);

                //Создание кнопки для восстановления настроек размеров

                description = "Восстановление параметров\nразмеров на плане\nпо сохраненным кнопкой Сохранения параметров размеров на плане";
                btnText = "Восстановление параметров\nразмеров на плане\nпо сохраненным";
                btnToolTip = "Параметры размеров на виде будут восстновлены из сохраненных ранее\nЕсли сохраненных параметров нет, текущие значения не изменятся";

                ButtonCreationParameters DimRestore = new ButtonCreationParameters(
                                                                                "DimentionLine.SetAnnotationsParameters",
                                                                                "АР",
                                                                                Properties.Resources.dimParamsRestore,
                                                                                description,
                                                                                btnText,
                                                                                btnToolTip);

                // This button runs SetAnnotationsParameters, which writes saved text positions
                // back onto the view's dimensions.
                RibbonCreate.CreateButton(application, DimRestore);
            }

            //Создание кнопки для осей
            string descriptionGrid = "Создает на виде размеры для выделенных осей.\nЕсли оси не выделены - построит для всех на виде";
            string btnTextGrid = "Размерная линия\nдля осей";
            string btnToolTipGrid = "Создает на виде размеры для выделенных осей.\nЕсли оси не выделены - построит для всех на виде";

            ButtonCreationParameters DimForGrid = new ButtonCreationParameters(
                                                                                "DimentionLine.CreateGridDimentions",
                                                                                "Общие",                                                                                
                                                                                Properties.Resources.dimLineGridIco,
                                                                                descriptionGrid,
                                                                                btnTextGrid,
                                                                                btnToolTipGrid);
           
            // The grid button sits outside the access check, so every user gets it, on the general
            // panel.
            RibbonCreate.CreateButton(application, DimForGrid);

            return Result.Succeeded;
        }
        
        /// <summary>
        /// Получение прав на пользование плагином
        /// </summary>
        /// <returns>True - если есть права</returns>
        public bool Access()
        {
            // access starts false, so any failure to reach or read the directory leaves the user
            // without the architecture tools.
            bool access = false;
            List<List<string>> adData = new List<List<string>>();

            string dc = "LDAP://dc1.corp.example";
            // The entry is bound with the account written here and AuthenticationTypes.None; no
            // connection is made until the search below runs.
            DirectoryEntry entry = new DirectoryEntry(dc, @"CORP\LDAP_USER_PLACEHOLDER".Trim(), "LDAP_PASSWORD_PLACEHOLDER".Trim(), AuthenticationTypes.None);

            // Any exception from the search is swallowed; rows gathered before it are still
            // checked below.
            try
            {
                DirectorySearcher searcher = new DirectorySearcher(entry);
                searcher.Filter = "(&(objectClass=user)(objectCategory=person))"; //Выбрать всех пользователей
                searcher.PageSize = 100; //Выбирать по 100 пользователей
                // FindAll returns every matching user, fetched in pages of the size set above, and
                // each result is opened as a DirectoryEntry to read its attributes.
                foreach (SearchResult resEnt in searcher.FindAll())
                {
                    List<string> thisResultAD = new List<string>();

                    DirectoryEntry de = resEnt.GetDirectoryEntry();
                    // Only users with both an account name and a department are kept, so each
                    // stored list is exactly [account name, department] and the indexes read below
                    // are valid; a user missing either attribute is dropped.
                    if (de.Properties["sAMAccountName"].Value != null)
                    {
                        thisResultAD.Add(de.Properties["sAMAccountName"].Value.ToString());
                    }
                    if (de.Properties["department"].Value != null)
                    {
                        thisResultAD.Add(de.Properties["department"].Value.ToString());
                    }
                    if (thisResultAD.Count == 2)
                    {
                        adData.Add(thisResultAD);
                    }

                }
            }
            catch (Exception exx)
            {
            }

            // The current Windows logon name is compared with ==, so case must match exactly:
            // logon "User1" does not match a stored "user1". The loop does not stop at a match;
            // any matching entry sets access to true and nothing sets it back.
            foreach (List<string> res_ in adData)
            {
                if (res_[0] == Environment.UserName)
                    if (res_[1] == "Архитекторы"||res_[1] == "BIM отдел")
                    {
                        access = true;
                    }
            }

            return access;
        }
    }
}
