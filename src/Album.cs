/*
 * Shows a picture album whose pages are the children of a container transform. Each page holds
 * picture components that display according to whether their unlocking achievement has been
 * earned. Focus toggles the album camera and panel; on opening it reloads the page and picture
 * lists, writes the unlocked count to the achievement statistics, then refreshes the current page.
 * PreviousPage and NextPage swap the active page and refresh, and refreshing saves the user
 * profile when any picture reports a change. Update closes the album when the album control is
 * pressed, and OpenAndShow opens it on the page holding a named picture.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Runtime;
using System.Collections.Generic;
using UnityEngine;







    public class Album : MonoBehaviour
    {
        #region Serialize Fields
        [SerializeField]
        private Transform pageContainer;

        [SerializeField]
        private Camera albumCamera;
        #endregion

        #region Class Members
        private List<GameObject> pages;

        /// <summary>
        /// Parallel to pages: entry i holds the picture components found under page i, so both
        /// lists share one index.
        /// </summary>
        private List<PictureAchievementUnlock[]> pictures;

        /// <summary>
        /// Index of the page currently shown; Focus sets it directly, and the navigation methods
        /// move it by one step.
        /// </summary>
        private int currentPageIndex = 0;

        private AlbumPanel albumPanel;

        private AchievementManagerDOTE achievementManager;

        /// <summary>
        /// Set once the child text mesh modifiers have been formatted, so that work runs only on
        /// the first display.
        /// </summary>
        private bool textMeshModsInit;

        private IInputService inputManager;

        private SelectableManager selectableManager;
        #endregion

        #region Properties
        public bool IsDisplayed
        {
            get;
            private set;
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Opens or closes the album. pageNumber becomes the current index, and RefreshContent
        /// indexes pages with it, so when display is true it has to lie between 0 and the page
        /// count minus one.
        /// </summary>
        public void Focus(bool display, int pageNumber = 0)
        {
            if (display)
            {
                AssertTextMeshModsInit();
            }

            albumCamera.enabled = display;
            currentPageIndex = pageNumber;

            if (albumPanel == null)
            {
                // Looked up lazily. While it stays null the panel steps are skipped, but the
                // camera, IsDisplayed and the selection category are still updated.
                albumPanel = SingletonManager.Get<AlbumPanel>(false);
            }
            if (albumPanel != null)
            {
                if (display)
                {
                    // Pages and pictures are rebuilt on every open, before the unlocked count and
                    // RefreshContent read them.
                    this.LoadPictures();

                    if (achievementManager == null)
                    {
                        achievementManager = SingletonManager.Get<AchievementManagerDOTE>(true);
                    }
                    achievementManager.CheckHeroUnlocks();
                    // Writes the current unlocked-picture count into the PICTURES_UNLOCKED
                    // statistic each time the album opens.
                    achievementManager.SetStatisticValue(StatisticName.PICTURES_UNLOCKED, GetUnlockedPictureCount());
                }
                albumPanel.AgeTransform.Visible = display;
                if (display)
                {
                    this.RefreshContent();
                }
            }
            IsDisplayed = display;

            if (selectableManager == null)
            {
                selectableManager = SingletonManager.Get<SelectableManager>(true);
            }
            if (IsDisplayed)
            {
                // Register and unregister come in pairs, which keeps the album's selection
                // category and popup registration in step with IsDisplayed.
                selectableManager.SetCategory(SelectionCategory.Album, -1, false);
                PopupMenuPanel.RegisterPopupMenuPanel(albumPanel);
            }
            else
            {
                selectableManager.UnsetCategory(SelectionCategory.Album, -1);
                PopupMenuPanel.UnregisterPopupMenuPanel(albumPanel);
            }
        }

        #region "Fix for the Album & RoundCorners TextMeshes (see RoundedFont perfab)"
        /// <summary>
        /// On the first call only, calls FormatText on every TextMeshModifier under the album,
        /// including inactive ones because of the true argument.
        /// </summary>
        private void AssertTextMeshModsInit()
        {
            if (!textMeshModsInit)
            {
                TextMeshModifier[] mods = GetComponentsInChildren<TextMeshModifier>(true);
                for (int i = 0, count = mods.Length; i < count; i++)
                {
                    mods[i].FormatText();
                }
                textMeshModsInit = true;
            }
        }
        #endregion

        #region Load Methods
        /// <summary>
        /// Rebuilds pages and pictures from the container's children in order. Each page is
        /// activated briefly because GetComponentsInChildren without the include-inactive flag
        /// skips inactive objects. The page is then deactivated, so all pages start hidden and only
        /// RefreshContent activates the current one.
        /// </summary>
        private void LoadPictures()
        {
            this.pages = new List<GameObject>();
            this.pictures = new List<PictureAchievementUnlock[]>();

            GameObject page;
            for (int i = 0; i < this.pageContainer.childCount; i++)
            {
                page = this.pageContainer.GetChild(i).gameObject;

                page.SetActive(true);
                this.pages.Add(page);
                this.pictures.Add(page.GetComponentsInChildren<PictureAchievementUnlock>());
                page.SetActive(false);
            }
        }
        #endregion

        #region Navigation
        public void PreviousPage()
        {
            if (this.currentPageIndex > 0)
            {
                // The post-decrement hides the page at the old index, then the page one step back
                // is shown; from index 2, page 2 is hidden and page 1 is shown.
                this.pages[this.currentPageIndex--].SetActive(false);
                this.pages[this.currentPageIndex].SetActive(true);
                this.RefreshContent();
            }
        }

        public void NextPage()
        {
            // The guard keeps the index at most pages.Count - 1. With 3 pages, moving from index 1
            // hides page 1 and shows page 2; from index 2 nothing happens.
            if (this.currentPageIndex < this.pages.Count - 1)
            {
                this.pages[this.currentPageIndex++].SetActive(false);
                this.pages[this.currentPageIndex].SetActive(true);
                this.RefreshContent();
            }
        }
        #endregion

        #region Utils
        /// <summary>
        /// Sets the navigation buttons, shows the current page and asks each of its pictures to
        /// show its unlocked state. It needs LoadPictures to have run and albumPanel to be set.
        /// </summary>
        private void RefreshContent()
        {
            // The 'prev' button is visible if the album isn't at the first page
            albumPanel.previousButton.Visible = currentPageIndex > 0;

            // The 'next' button is visible if the album isn't at the last page
            albumPanel.nextButton.Visible = currentPageIndex < this.pages.Count - 1;

            this.pages[this.currentPageIndex].SetActive(true);

            bool changed = false;

            if (achievementManager == null)
            {
                achievementManager = SingletonManager.Get<AchievementManagerDOTE>(true);
            }
            foreach (PictureAchievementUnlock picture in this.pictures[this.currentPageIndex])
            {
                // The |= operator on bools does not short-circuit, so every picture's Show runs
                // even after one has reported a change.
                changed |= picture.Show(achievementManager.GetAchievement(picture.UnlockingAchievement, false));
            }

            if (changed)
            {
                // If an achievement was unlocked here the profile needs to be flushed to disk
                UserProfile.SaveToFile();
            }
        }

        /// <summary>
        /// Unity per-frame callback. It does nothing while the album is hidden; otherwise the album
        /// control closes it, so the same control acts as a close key.
        /// </summary>
        void Update()
        {
            if (!this.IsDisplayed)
            {
                return;
            }

            if (this.inputManager == null)
            {
                this.inputManager = Services.GetService<IInputService>();
            }
            if (inputManager.GetControlDown(global::Control.Album))
            {
                Focus(false, 0);
            }
        }

        /// <summary>
        /// Counts pictures on all pages whose unlocking achievement is achieved, skipping those
        /// flagged IgnoreForCollectorAchivement. It loads the pictures first if they were never
        /// loaded, so it works before the album is opened.
        /// </summary>
        public int GetUnlockedPictureCount()
        {
            if (null == pictures)
                LoadPictures();

            int count = 0;

            if (pictures != null)
            {
                AchievementManagerDOTE achievementsManager = SingletonManager.Get<AchievementManagerDOTE>(true);

                for (int p = 0; p < pictures.Count; p++)
                {
                    foreach (PictureAchievementUnlock picture in pictures[p])
                    {
                        if (!picture.IgnoreForCollectorAchivement && achievementsManager.GetAchievement(picture.UnlockingAchievement, false))
                        {
                            count++;
                        }
                    }
                }
            }
            return count;
        }

        /// <summary>
        /// Scans pages in order and opens the album on the first page holding a picture whose
        /// GameObject name equals pictureName. The inner break ends the scan of that page and the
        /// outer break ends the page loop. An unknown name only logs an error.
        /// </summary>
        public void OpenAndShow(string pictureName)
        {
            if (null == pictures)
                LoadPictures();

            if (pictures != null)
            {
                int page = -1;

                for (int p = 0; p < pictures.Count; p++)
                {
                    for (int i = 0; i < pictures[p].Length; i++)
                    {
                        if (pictures[p][i].name == pictureName)
                        {
                            page = p;
                            break;
                        }
                    }
                    if (page >= 0)
                        break;
                }


                if (page < 0)
                {
                    Diagnostics.LogError("Could not find picture {0} in the album", new object[] { pictureName });
                }
                else
                {
                    Focus(true, page);
                }
            }
        }
        #endregion
        #endregion
    }
