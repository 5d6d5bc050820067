/*
 * Shows a pupil's portfolio of observations and a form for recording a new home observation with
 * photos and tagged children, then storing it locally and posting it to the server. Tapping the
 * add button opens the form. Photos from the camera or gallery go through AddMediaFile into
 * SelectedMedias, and children are tagged through TagChildrenPage into SelectedChildren. Send
 * builds an Observation, saves it, queues it in the shared unsent list and posts every queued
 * observation through SendSelectedObservation, which works on SelectedObservation and deletes the
 * local record only after the server answers with data. The list and media collections live on the
 * PortfolioViewModel singleton, and updateSentStatus keeps the unsent banner and the offline bar
 * in step with that state.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Plugin.Connectivity;
using System.Linq;
using System.Net.Http;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Extensions;
using Acr.UserDialogs;
using Newtonsoft.Json;
using FFImageLoading.Forms;

namespace LearningDiary
{
    public partial class ObservationListPage : LearningDiaryBasePage, INotifyPropertyChanged
    {
        /// <summary>
        /// References to controls built in InitializeComponent, kept so the handlers below can
        /// show, hide, read and clear them; each is null until InitializeComponent has run.
        /// </summary>
        private ControlTemplate ListTemplate;
        private Grid ContentGrid;
        private Grid TitleBar;
        private Label TitleLabel;
        private Frame sendAlertGrid;
        private ScrollView editScroll;
        private Button toggleObsButton;
        private Grid editGrid;
        private CustomDatePicker datePicker;
        private CustomEntry titleEntry;
        private CustomEditor commentEntry;
        private Grid childGrid;
        private NativeListView ObservationListView;
        private Frame connectionStatusBar;

        private Media _selectedMedia;
        /// <summary>
        /// The media just built by the add-media handler; it is set, added to SelectedMedias and
        /// then reset to null, with a change notice each time the value differs.
        /// </summary>
        public Media SelectedMedia
        {
            get
            {
                return _selectedMedia;
            }
            set
            {
                // Reference comparison: assigning the same instance again raises no change notice.
                if (value != _selectedMedia)
                {
                    _selectedMedia = value;
                    OnPropertyChanged("SelectedMedia");
                }
            }
        }

        private Pupil _selectedChild;
        /// <summary>
        /// The single tagged child; the value changes and notifies only when a different instance
        /// is assigned.
        /// </summary>
        public Pupil SelectedChild
        {
            get
            {
                return _selectedChild;
            }
            set
            {
                if (value != _selectedChild)
                {
                    _selectedChild = value;
                    OnPropertyChanged("SelectedChild");
                }
            }
        }

        /// <summary>
        /// The same collection instance is handed to TagChildrenPage, so children added or removed
        /// there show in the bound child view without reassigning this property.
        /// </summary>
        private ObservableCollection<Pupil> _selectedChildren = new ObservableCollection<Pupil>();
        public ObservableCollection<Pupil> SelectedChildren
        {
            get { return _selectedChildren; }
            // Unlike the two properties above, this setter raises a change notice even when the
            // same collection is assigned again.
            set
            {
                _selectedChildren = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Passes through to the shared view model, so the list rows follow that singleton's
        /// collection; the page itself never raises a notice for this property.
        /// </summary>
        public ObservableCollection<ObsTableForView> ObservationList
        {
            get { return PortfolioViewModel.Instance.ObservationList; }
        }

        /// <summary>
        /// Shared with the view model; the media view in the form binds to it by the name
        /// "SelectedMedias".
        /// </summary>
        public ObservableCollection<Media> SelectedMedias
        {
            get { return PortfolioViewModel.Instance.SelectedMedias; }
        }

        /// <summary>
        /// The observation that SendSelectedObservation posts; it is set when the form opens, when
        /// Send builds a new observation and for each item of the send loop.
        /// </summary>
        public Observation SelectedObservation { get; set; }

        public ObservationListPage()
        {
            InitializeComponent();
            // With the page as its own binding context, the paths "SelectedMedias",
            // "SelectedChildren" and "ObservationList" used in InitializeComponent resolve against
            // the properties above.
            BindingContext = this;

            // Must follow InitializeComponent, since it writes to the title label, banner and date
            // picker created there.
            SetTranslations();
        }

        /// <summary>
        /// Builds the whole page in code. ContentGrid has four rows: a 44-unit title bar, an
        /// auto-sized edit area (unsent banner above a scrolling form whose grid starts hidden),
        /// the observation list taking the remaining space, and a 40-unit last row. The footer and
        /// the offline bar share that last row; the bar is added after the footer, so it covers the
        /// footer while visible. Cell, button text and comment box sizes differ by idiom, such as
        /// 75 on phones and 100 on tablets, and are also placed in Resources with the converters
        /// and the list template.
        /// </summary>
        private void InitializeComponent()
        {
            var headerColor = Color.FromHex("#0066CC");
            var alertColor = Color.FromHex("#FFFF66");
            var linkColor = Color.FromHex("#0865F0");

            var cellGridSize = new OnIdiom<GridLength> { Phone = new GridLength(75), Tablet = new GridLength(100), Desktop = new GridLength(100) };
            var cellSize = new OnIdiom<double> { Phone = 75, Tablet = 100, Desktop = 100 };
            var buttonTextSize = new OnIdiom<double> { Phone = 10, Tablet = 13, Desktop = 13 };
            var commentBoxHeight = new OnIdiom<double> { Phone = 80, Tablet = 120, Desktop = 120 };

            ListTemplate = new ControlTemplate(CreateListTemplateContent);

            Resources = new ResourceDictionary
            {
                { "StringFormatConverter", new StringFormatConverter() },
                { "ObservationSelectBackgroundConverter", new ObservationSelectBackgroundConverter() },
                { "MediaTypeToBooleanConverter", new MediaTypeToBooleanConverter() },
                { "MediaTypeToFilename", new MediaTypeToFilename() },
                { "MyCellGridSize", cellGridSize },
                { "MyCellSize", cellSize },
                { "MyButtonTextSize", buttonTextSize },
                { "MyCommentBoxHeight", commentBoxHeight },
                { "ListTemplate", ListTemplate }
            };

            BackgroundColor = headerColor;
            Padding = new OnPlatform<Thickness> { iOS = new Thickness(0, 20, 0, 0) };

            // title bar with the menu button and the page title
            var menuTap = new TapGestureRecognizer();
            menuTap.Tapped += MenuButtonClicked;
            var menuLayout = new RelativeLayout
            {
                WidthRequest = 30,
                HeightRequest = 30,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center
            };
            menuLayout.GestureRecognizers.Add(menuTap);
            ((Layout<View>)menuLayout).Children.Add(new Image
            {
                Aspect = Aspect.AspectFill,
                Source = "menu.png",
                WidthRequest = 30,
                HeightRequest = 30,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center
            });
            Grid.SetColumn(menuLayout, 0);

            TitleLabel = new Label
            {
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            TitleLabel.SetDynamicResource(Label.FontSizeProperty, "FontSize17");
            var titleLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Children = { TitleLabel }
            };
            Grid.SetColumn(titleLayout, 1);

            TitleBar = new Grid
            {
                HeightRequest = 44,
                Padding = new Thickness(4, 0),
                BackgroundColor = headerColor,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = 30 },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = 30 }
                }
            };
            Grid.SetRow(TitleBar, 0);
            TitleBar.Children.Add(menuLayout);
            TitleBar.Children.Add(titleLayout);

            // alert for unsent observations
            var unsentLabel = new Label
            {
                BackgroundColor = Color.Transparent,
                Text = Translate("UnsentObservations"),
                VerticalOptions = LayoutOptions.Center,
                LineBreakMode = LineBreakMode.WordWrap
            };
            unsentLabel.SetDynamicResource(Label.FontSizeProperty, "FontSize14");

            var sendTap = new TapGestureRecognizer();
            sendTap.Tapped += SendButtonClick;
            var sendImage = new Image
            {
                Aspect = Aspect.AspectFill,
                Source = ImageResource("LearningDiary.Resources.Images.mail.png"),
                WidthRequest = 25,
                HeightRequest = 25,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.Transparent
            };
            sendImage.GestureRecognizers.Add(sendTap);
            Grid.SetColumn(sendImage, 1);

            var alertContent = new Grid
            {
                Padding = new Thickness(5, 0, 5, 0),
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = 25 }
                }
            };
            alertContent.Children.Add(unsentLabel);
            alertContent.Children.Add(sendImage);

            sendAlertGrid = new Frame
            {
                Margin = new Thickness(10, 10, 10, 0),
                Padding = new Thickness(4),
                BackgroundColor = alertColor,
                OutlineColor = Color.Red,
                Content = alertContent
            };

            // observation edit panel
            toggleObsButton = new Button
            {
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.Start,
                Text = "+ Add home observation...",
                TextColor = linkColor
            };
            toggleObsButton.Clicked += AddObservation_Clicked;

            datePicker = new CustomDatePicker
            {
                HeightRequest = 40,
                HorizontalOptions = LayoutOptions.Start
            };
            Grid.SetRow(datePicker, 0);

            titleEntry = new CustomEntry
            {
                Placeholder = Translate("TitleOptionalPlaceholder"),
                HeightRequest = 40,
                Keyboard = Keyboard.Text,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            titleEntry.SetDynamicResource(Entry.FontSizeProperty, "FontSize15");
            titleEntry.Focused += ElementFocused;
            Grid.SetRow(titleEntry, 1);

            var commentLabel = new Label { Text = Translate("YourComments") };
            commentLabel.SetDynamicResource(Label.FontSizeProperty, "FontSize15");
            Grid.SetRow(commentLabel, 2);

            commentEntry = new CustomEditor
            {
                HeightRequest = commentBoxHeight,
                Keyboard = Keyboard.Text,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            commentEntry.SetDynamicResource(Editor.FontSizeProperty, "FontSize15");
            commentEntry.Focused += ElementFocused;
            Grid.SetRow(commentEntry, 3);

            // media selection
            var mediaButtonTap = new TapGestureRecognizer();
            mediaButtonTap.Tapped += addMedia_ButtonClicked;
            var mediaButton = new ContentView
            {
                BackgroundColor = Color.White,
                Content = new StackLayout
                {
                    VerticalOptions = LayoutOptions.Center,
                    Children =
                    {
                        new Image
                        {
                            Aspect = Aspect.AspectFill,
                            Source = ImageResource("LearningDiary.Resources.Images.photo-camera.png"),
                            HeightRequest = 40,
                            WidthRequest = 40,
                            HorizontalOptions = LayoutOptions.Center
                        },
                        new Label
                        {
                            Text = Translate("AddMedia"),
                            HorizontalTextAlignment = TextAlignment.Center,
                            TextColor = linkColor,
                            FontSize = buttonTextSize
                        }
                    }
                }
            };
            mediaButton.GestureRecognizers.Add(mediaButtonTap);
            var mediaButtonBorder = new ContentView
            {
                BackgroundColor = Color.Gray,
                Padding = new Thickness(1),
                HeightRequest = cellSize,
                WidthRequest = cellSize,
                VerticalOptions = LayoutOptions.Start,
                Content = mediaButton
            };

            var mediaView = new WrapView
            {
                BackgroundColor = Color.White,
                Spacing = 10,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            mediaView.SetBinding(WrapView.ItemsSourceProperty, "SelectedMedias");
            mediaView.SetValue(WrapView.OrientationProperty, StackOrientation.Horizontal);
            mediaView.SetValue(WrapView.ItemTemplateProperty, new DataTemplate(CreateMediaItemTemplateContent));
            Grid.SetColumn(mediaView, 1);

            var mediaGrid = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = cellGridSize },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };
            mediaGrid.Children.Add(mediaButtonBorder);
            mediaGrid.Children.Add(mediaView);
            Grid.SetRow(mediaGrid, 4);

            // children tagging
            var childrenButtonTap = new TapGestureRecognizer();
            childrenButtonTap.Tapped += tagChildren_ButtonClicked;
            var childrenButton = new ContentView
            {
                BackgroundColor = Color.White,
                Content = new StackLayout
                {
                    VerticalOptions = LayoutOptions.Center,
                    Children =
                    {
                        new CachedImage
                        {
                            Aspect = Aspect.AspectFill,
                            Source = ImageResource("LearningDiary.Resources.Images.person2.png"),
                            HeightRequest = 40,
                            WidthRequest = 40,
                            HorizontalOptions = LayoutOptions.Center
                        },
                        new Label
                        {
                            Text = Translate("TagChildren"),
                            HorizontalTextAlignment = TextAlignment.Center,
                            TextColor = linkColor,
                            FontSize = buttonTextSize
                        }
                    }
                }
            };
            childrenButton.GestureRecognizers.Add(childrenButtonTap);
            var childrenButtonBorder = new ContentView
            {
                BackgroundColor = Color.Gray,
                Padding = new Thickness(1),
                WidthRequest = cellSize,
                HeightRequest = cellSize,
                Content = childrenButton
            };

            var childrenView = new WrapView
            {
                BackgroundColor = Color.White,
                Spacing = 10,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            childrenView.SetBinding(WrapView.ItemsSourceProperty, "SelectedChildren");
            childrenView.SetValue(WrapView.OrientationProperty, StackOrientation.Horizontal);
            childrenView.SetValue(WrapView.ItemTemplateProperty, new DataTemplate(CreateChildItemTemplateContent));
            Grid.SetColumn(childrenView, 1);

            childGrid = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = cellGridSize },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };
            childGrid.Children.Add(childrenButtonBorder);
            childGrid.Children.Add(childrenView);
            Grid.SetRow(childGrid, 5);

            // save button
            var saveTap = new TapGestureRecognizer();
            saveTap.Tapped += saveButton_Clicked;
            var saveLayout = new StackLayout
            {
                Padding = new Thickness(5),
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.End,
                Spacing = 5,
                Children =
                {
                    new Image
                    {
                        Aspect = Aspect.AspectFill,
                        Source = ImageResource("LearningDiary.Resources.Images.mail.png"),
                        HeightRequest = 35,
                        WidthRequest = 35,
                        VerticalOptions = LayoutOptions.Center
                    },
                    new Label
                    {
                        BackgroundColor = Color.White,
                        Text = Translate("Send"),
                        TextColor = linkColor,
                        VerticalTextAlignment = TextAlignment.Center,
                        HeightRequest = 35
                    }
                }
            };
            saveLayout.GestureRecognizers.Add(saveTap);
            var saveGrid = new Grid();
            saveGrid.Children.Add(saveLayout);
            Grid.SetRow(saveGrid, 6);

            editGrid = new Grid
            {
                IsVisible = false,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };
            editGrid.Children.Add(datePicker);
            editGrid.Children.Add(titleEntry);
            editGrid.Children.Add(commentLabel);
            editGrid.Children.Add(commentEntry);
            editGrid.Children.Add(mediaGrid);
            editGrid.Children.Add(childGrid);
            editGrid.Children.Add(saveGrid);

            editScroll = new ScrollView
            {
                Orientation = ScrollOrientation.Vertical,
                Content = new ContentView
                {
                    Padding = new Thickness(10, 10, 10, 7),
                    Content = new ContentView
                    {
                        Padding = new Thickness(1),
                        BackgroundColor = Color.Gray,
                        Content = new StackLayout
                        {
                            BackgroundColor = Color.White,
                            Padding = new Thickness(5, 0, 5, 0),
                            Children = { toggleObsButton, editGrid }
                        }
                    }
                }
            };
            Grid.SetRow(editScroll, 1);

            var editArea = new Grid
            {
                IsClippedToBounds = true,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };
            Grid.SetRow(editArea, 1);
            editArea.Children.Add(sendAlertGrid);
            editArea.Children.Add(editScroll);

            // observation list
            ObservationListView = new NativeListView(ListViewCachingStrategy.RecycleElement)
            {
                BackgroundColor = Color.White,
                HasUnevenRows = true,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.Fill,
                IsPullToRefreshEnabled = true,
                SeparatorVisibility = SeparatorVisibility.None
            };
            ObservationListView.SetBinding(ListView.ItemsSourceProperty, "ObservationList");
            ObservationListView.ItemSelected += ObservationListView_ItemTapped;
            ObservationListView.Refreshing += ObservationListView_Refreshing;
            ObservationListView.ItemTemplate = new DataTemplate(CreateObservationCell);
            Grid.SetRow(ObservationListView, 2);

            // footer
            var copyrightLabel = new Label
            {
                Text = "Interactive Learning Diary (c) 2018",
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.Center
            };
            copyrightLabel.SetDynamicResource(Label.FontSizeProperty, "FontSize12");
            Grid.SetColumn(copyrightLabel, 0);

            var versionLabel = new Label
            {
                Text = "v1.2.2",
                HorizontalOptions = LayoutOptions.End,
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.Center
            };
            versionLabel.SetDynamicResource(Label.FontSizeProperty, "FontSize12");
            Grid.SetColumn(versionLabel, 1);

            var footerGrid = new Grid
            {
                BackgroundColor = headerColor,
                Padding = new Thickness(15, 0, 15, 0),
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = 50 }
                }
            };
            Grid.SetRow(footerGrid, 3);
            footerGrid.Children.Add(copyrightLabel);
            footerGrid.Children.Add(versionLabel);

            var connectionLabel = new Label
            {
                Text = "No connection – observations will be stored for you to send when a connection becomes available",
                LineBreakMode = LineBreakMode.WordWrap
            };
            connectionLabel.SetDynamicResource(Label.FontSizeProperty, "FontSize14");

            connectionStatusBar = new Frame
            {
                BackgroundColor = alertColor,
                Padding = new Thickness(15, 0, 15, 0),
                OutlineColor = Color.Transparent,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = connectionLabel
            };
            Grid.SetRow(connectionStatusBar, 3);

            ContentGrid = new Grid
            {
                BackgroundColor = Color.White,
                RowSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition { Height = 44 },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = 40 }
                }
            };
            ContentGrid.Children.Add(TitleBar);
            ContentGrid.Children.Add(editArea);
            ContentGrid.Children.Add(ObservationListView);
            ContentGrid.Children.Add(footerGrid);
            ContentGrid.Children.Add(connectionStatusBar);

            Content = ContentGrid;
        }

        /// <summary>
        /// Resolves a translation key through the markup extension's ProvideValue with no service
        /// provider, so the code-built controls get the same text a XAML Translate markup would
        /// give.
        /// </summary>
        private static string Translate(string key)
        {
            return (string)((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);
        }

        /// <summary>
        /// Loads an embedded image by resource name, as the image resource markup extension would
        /// in XAML, e.g. the mail and camera icons built above.
        /// </summary>
        private static ImageSource ImageResource(string source)
        {
            return (ImageSource)((IMarkupExtension)new ImageResourceExtension { Source = source }).ProvideValue(null);
        }

        public void ElementFocused(System.Object sender, FocusEventArgs args)
        {
            // Nothing scrolls while the edit scroll is missing or hidden.
            if (editScroll != null && editScroll.IsVisible)
            {
                Element element = (Element)sender;
                Debug.WriteLine("Label Focused: " + element.ClassId);
                // note we use the key element - usually the entry  as the parent of the whole block from the top - which is a grid
                editScroll.ScrollToAsync(element.Parent.Parent, ScrollToPosition.Start, true);
                Debug.WriteLine("Exit ElementFocused");

            }
        }

        private object CreateListTemplateContent()
        {
            // Every use of the "ListTemplate" control template gets fresh content, created from
            // the data template that LoadDataTemplate returns.
            return LoadDataTemplate().CreateContent();
        }

        /// <summary>
        /// A media item of the form: its thumbnail.
        /// </summary>
        private object CreateMediaItemTemplateContent()
        {
            // Fixed at 75 by 75 and filled edge to edge, so thumbnails of any shape line up in the
            // wrap view.
            var image = new Image { Aspect = Aspect.AspectFill, WidthRequest = 75, HeightRequest = 75 };
            image.SetBinding(Image.SourceProperty, "ThumbnailImage");
            return image;
        }

        /// <summary>
        /// A tagged child of the form: picture and name.
        /// </summary>
        private object CreateChildItemTemplateContent()
        {
            // Each tagged child is shown as a 40 by 40 picture above its centred name, bound to
            // PupilImage and PupilName.
            var image = new Image { WidthRequest = 40, HeightRequest = 40 };
            image.SetBinding(Image.SourceProperty, "PupilImage");
            var name = new Label { HorizontalTextAlignment = TextAlignment.Center };
            name.SetBinding(Label.TextProperty, "PupilName");
            return new StackLayout { Children = { image, name } };
        }

        /// <summary>
        /// A photo of a portfolio observation; tapping it opens the picture.
        /// </summary>
        private View CreateMediaItemView()
        {
            // The tap handler is attached per view, so MediaClicked receives this image as sender
            // and reads the photo row from its binding context.
            var image = new CachedImage { Aspect = Aspect.AspectFill, WidthRequest = 100, HeightRequest = 100 };
            image.SetBinding(CachedImage.SourceProperty, "ImageSource");
            var tap = new TapGestureRecognizer();
            tap.Tapped += MediaClicked;
            image.GestureRecognizers.Add(tap);
            return image;
        }

        async void MediaClicked(object sender, EventArgs e)
        {
            // The sender's binding context must be an ObsPhotoTable; any other type throws an
            // invalid cast here.
            var photo = (ObsPhotoTable)((BindableObject)sender).BindingContext;
            var mediaDir = DependencyService.Get<IMediaManager>().GetMediaDirectory();
            // Path.Combine joins the media directory and the thumbnail path; if the thumbnail path
            // is already rooted, Combine returns it unchanged. The viewer opens as a modal page
            // with no animation.
            await Navigation.PushModalAsync(new ImageViewerPage { Image = Path.Combine(mediaDir, photo.PhotoThumbnailPath) }, false);
        }

        /// <summary>
        /// Toggles this user's like of the tapped observation; the icon changes once the server
        /// has it.
        /// </summary>
        async void LikeClicked(object sender, EventArgs e)
        {
            var observation = (ObsTableForView)((BindableObject)sender).BindingContext;
            bool isLike = !observation.IsLike;
            // The body is a JSON object with ObsID and the new IsLike value; the flag on the row
            // is only changed when the response has no "error" key.
            var data = new Dictionary<string, object> { ["ObsID"] = observation.ObsID, ["IsLike"] = isLike };
            var result = await NetHttp.Instance.CallPost("like", JsonConvert.SerializeObject(data));
            if (!result.ContainsKey("error"))
            {
                observation.IsLike = isLike;
            }
        }

        async void commentsClicked(object sender, EventArgs e)
        {
            var observation = (ObsTableForView)((BindableObject)sender).BindingContext;
            // The comments page gets the observation's comment collection plus the IDs and pupil
            // name it needs to post new comments against it.
            var page = new ObservationCommentsPage(observation.Comments)
            {
                ObservationID = observation.ObsID,
                PupilID = observation.ObsPupilID,
                PupilName = observation.ObsPupilName
            };
            await Navigation.PushPopupAsync(page);
        }

        async void nextStepClicked(object sender, EventArgs e)
        {
            var observation = (ObsTableForView)((BindableObject)sender).BindingContext;
            // Next steps and assessments open as popups over the list rather than as pushed pages.
            await Navigation.PushPopupAsync(new ObservationNextStepPage { NextSteps = observation.NextSteps });
        }

        async void assessmentsClicked(object sender, EventArgs e)
        {
            var observation = (ObsTableForView)((BindableObject)sender).BindingContext;
            await Navigation.PushPopupAsync(new ObservationAssessmentsPage { Assessments = observation.Assessments });
        }

        /// <summary>
        /// Copies a picture into the media directory as fileName, writes its thumbnail and records
        /// it as a Media.
        /// </summary>
        private async Task<Media> AddMediaFile(string path, string fileName)
        {
            var mediaManager = DependencyService.Get<IMediaManager>();
            // The copy is awaited before the database record is made, so a failing copy throws
            // before any Media row exists.
            await mediaManager.CopyFile(path, Path.Combine(mediaManager.GetMediaDirectory(), fileName));
            var media = DatabaseManager.AddMediaFromPath(fileName);
            // The thumbnail is built from the copied file, bounded to 250 by 250, and written to
            // the media's thumbnail path; the caller gets the Media only after both steps finish.
            await mediaManager.WriteThumbnail(media.GetFullPath(), 250, 250, media.GetThumbsPath());
            return media;
        }

        private bool IsObservationForToday()
        {
            // Only the date parts are compared, so a picker date at 23:59 yesterday is still not
            // today.
            return this.datePicker.Date.Date == DateTime.Now.Date;
        }

        private string ObsForToday()
        {
            // The "D" format is the current culture's long date pattern, shown as the page title.
            return DateTime.Now.ToString("D");
        }

        protected void SetTranslations()
        {
            // The banner colour is reset here in RGB components, matching the hex colour used when
            // the banner was built.
            sendAlertGrid.BackgroundColor = new Color(1F, 1F, 0.4F);
            TitleLabel.Text = ObsForToday();

            datePicker.TextColor = Color.FromRgb(0,0,0);
            datePicker.IsEnabled = true;
            // A red date warns that the form's date is not today.
            if (!this.IsObservationForToday())
            {
                datePicker.TextColor = Color.Red;
            }
        }

        /// <summary>
        /// Closes the observation form and shows the portfolio list with the unsent banner.
        /// </summary>
        public void ShowObservationsListPanel()
        {
            // The form is hidden before updateSentStatus runs, because the banner's visibility
            // depends on editGrid.IsVisible.
            this.editGrid.IsVisible = false;
            this.toggleObsButton.Text = "+ Add home observation...";
            this.toggleObsButton.TextColor = Color.FromHex("#0865F0");
            this.TitleLabel.Text = ObsForToday();
            this.datePicker.IsEnabled = true;
            this.ContentGrid.BackgroundColor = Color.White;
            updateSentStatus();
        }

        /// <summary>
        /// The banner shows while observations wait to be sent and the form is closed; the
        /// connection bar shows while offline.
        /// </summary>
        public void updateSentStatus()
        {
            // For example, with the form closed and two unsent observations the banner shows; with
            // the form open it stays hidden whatever the count.
            this.sendAlertGrid.IsVisible = !this.editGrid.IsVisible && PortfolioViewModel.Instance.UnsentObservations.Count > 0;
            this.connectionStatusBar.IsVisible = !App.IsConnected();
        }

        // note this is called when we return to the observation list panel
        protected async void RefreshObservationList()
        {
            // The rows are reloaded only after the refresh handler has set ItemsSource to null; on
            // every other call this method only updates the banner and the offline bar.
            if (this.ObservationListView != null && this.ObservationListView.ItemsSource == null)
            {
                // A pull to refresh dropped the rows: the portfolio is read again, which clears the
                // unsent list, so the stored unsent observations are queued again.
                await PortfolioViewModel.Instance.ReadObservationsForPupil(DatabaseManager.GetSettings().LastViewedPupilID);
                // The null-conditional count makes an observation with no pupil list fail the
                // test, since a null count compared with 0 is false, so only stored unsent
                // observations with at least one tagged child are queued.
                foreach (var observation in DatabaseManager.GetAllObservation().Where(o => o.IsNeedSent && o.Pupils?.Count > 0))
                {
                    PortfolioViewModel.Instance.UnsentObservations.Add(observation);
                }
                // Points the list back at the shared collection now that it has been read again.
                this.ObservationListView.ItemsSource = this.ObservationList;
            }
            updateSentStatus();
        }

        /// <summary>
        /// Event-shaped overload used by the refresh handler and OnAppearing; it forwards to the
        /// parameterless version without awaiting it.
        /// </summary>
        private void RefreshObservationList(object sender, System.EventArgs e)
        {
            this.RefreshObservationList();
        }

        /// <summary>
        /// Event handler called when an observation list item is selected
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void ObservationListView_ItemTapped(object sender, SelectedItemChangedEventArgs e)
        {
            // Fires on every selection change and shows an alert with fixed text.
            await DisplayAlert("Title", "ObservationListView_ItemTapped", "ok");
        }

        /// <summary>
        /// Event handler called for when observation list is refreshed
        /// Reloads the observationList and sets isRefreshing state to false to hide the cicular indicator
        /// The View is refreshed due to the update to the model
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>

        void ObservationListView_Refreshing(object sender, EventArgs e)
        {
            // Clearing ItemsSource first is what makes RefreshObservationList take its reload
            // path.
            ObservationListView.ItemsSource = null;
            // The spinner is hidden straight away; the reload that follows is not awaited, so the
            // rows return later.
            ObservationListView.IsRefreshing = false;
            this.RefreshObservationList(sender, e);
        }

        async void tagChildren_ButtonClicked(Object sender, EventArgs e)
        {
            // PageOption Tag opens the children page in tagging mode, and it edits this page's
            // SelectedChildren collection in place.
            var popup = new TagChildrenPage { PageOption = ChildrenPageOption.Tag, SelectedChildren = this.SelectedChildren };
            await Navigation.PushModalAsync(popup);
        }

        async void addMedia_ButtonClicked(Object sender, EventArgs e)
        {

            // will only display popup if at least one action available
            if (CrossMedia.Current.IsCameraAvailable || CrossMedia.Current.IsPickPhotoSupported)
            {
                // display action sheet for taking a photo or choosing from gallery
                var action = await DisplayActionSheet(Translate("MediaSelectionAvailable"),
                    Translate("Cancel"), null,
                    Translate("MediaOptionPhotograph"),
                    Translate("MediaOptionGallery"));

                // DisplayActionSheet returns the translated button text, so each case compares
                // against the same translation the button showed. Cancel, or any other text, falls
                // through to default.
                switch (action)
                {

                    case var photograph when photograph == Translate("MediaOptionPhotograph"):
                        // we need both of these before requesting a media file as we need permissions before then
                        if (!CrossMedia.Current.IsTakePhotoSupported)
                        {
                            await DisplayAlert(Translate("NoCameraTitle"), Translate("NoCamera"), "OK");
                            break;
                        }
                        else if (CrossMedia.Current.IsTakePhotoSupported)
                        {
                            // The loading dialog is shown before the camera opens and stays up
                            // until HideLoading after the capture, even if the user cancels.
                            UserDialogs.Instance.ShowLoading(Translate("WaitComment"));
                        }

                        var mediaFile = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                        {
                            // small images will be uploaded to the server with the observation
                            // base64 encoded photographs are too big to send.
                            // if media passed in with observation this constrains the maximum when using the filesystem server option
                            // Note the large thumbnails are only used to calculate the photo watermark
                            CompressionQuality = 15,

                            // stored images resized to prevent fragmentation from reloading permanent copy 
                            // of large camera images (as much as 8MB) off the file system

                            PhotoSize = PhotoSize.Large,
                            MaxWidthHeight = 4000,
                            Directory = "LearningDiary",
                            Name = DateTime.Now.ToString("yyyyMMdd_hhmmss") + ".jpg"
                        });
                        // if a mediaFile exists then copy it into the media directory
                        // and create a media object
                        // against the observation
                        // and add to the transient medias collection

                        if (mediaFile != null)
                        {
                            // Format "N" gives 32 hex digits with no hyphens; with ".jpg" appended
                            // it is the stored file name.
                            var imageId = Guid.NewGuid().ToString("N");
                            // The stored copy is named from the GUID, not from the camera's
                            // timestamp name, so names in the media directory do not clash.
                            var fileName = imageId + ".jpg";

                            // After the await, the new media is added to the shared collection and
                            // the property is cleared, raising two change notices.
                            SelectedMedia = await AddMediaFile(mediaFile.Path, fileName);
                            this.SelectedMedias.Add(this.SelectedMedia);
                            this.SelectedMedia = null;  // want to unhighlight
                        }
                        // Runs whether or not a photo came back; TakePhotoAsync returns null when
                        // the user cancels the camera.
                        UserDialogs.Instance.HideLoading();
                        break;
                    case var gallery when gallery == Translate("MediaOptionGallery"):
                        // we need both of these before requesting a media file as we need permissions before then
                        if (!CrossMedia.Current.IsPickPhotoSupported)
                        {
                            await DisplayAlert(Translate("NoGalleryTitle"), Translate("NoGallery"), "OK");
                            break;
                        }
                        else if (CrossMedia.Current.IsPickPhotoSupported)
                        {
                            UserDialogs.Instance.ShowLoading(Translate("WaitCommentGallery"));
                        }
                        // to provide small thumbnails and the ability to watermark when using the file system
                        // avoiding the fragmentation that would occur when reading in the whole image file
                        var pickedMediaFile = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions()
                        {
                            // small images will be uploaded to the server with the observation
                            CompressionQuality = 30,
                            // server storage option target
                            MaxWidthHeight = 4000,
                            CustomPhotoSize = 100
                        });
                        // PickPhotoAsync returns null when the user backs out of the gallery; then
                        // only the loading dialog is closed.
                        if (pickedMediaFile != null)
                        {
                            // Each ShowLoading call below replaces the dialog text, giving a
                            // progress message between steps.
                            UserDialogs.Instance.ShowLoading("Retrieving picked media...");
                            var imageId = Guid.NewGuid().ToString("N");
                            var fileName = imageId + ".jpg";

                            // if a mediaFile exists then copy it into the media directory
                            // and create a media object
                            // against the observation
                            // and add to the transient medias collection
                            UserDialogs.Instance.ShowLoading("Building selected media...");

                            SelectedMedia = await AddMediaFile(pickedMediaFile.Path, fileName);
                            UserDialogs.Instance.ShowLoading("Built selected media...");
                            this.SelectedMedias.Add(this.SelectedMedia);
                            UserDialogs.Instance.ShowLoading("Built selected medias...");
                            this.SelectedMedia = null;  // want to unhighlight
                            UserDialogs.Instance.ShowLoading("Built selected medias...");
                        }
                        // Closes the dialog for both a picked photo and a cancelled pick.
                        UserDialogs.Instance.HideLoading();
                        break;
                    default:
                        break;
                }
            }

        }

        /// <summary>
        /// Opens the form with a fresh observation at the current time and empty media and
        /// children; Send stores and sends what is filled in.
        /// </summary>
        private async void AddObservation_Clicked(object sender, System.EventArgs e)
        {
            // The form is cleared before it opens, so text, media and children from a previous
            // entry are not carried over.
            this.titleEntry.Text = "";
            this.commentEntry.Text = "";
            this.SelectedMedias.Clear();
            this.SelectedChildren.Clear();

            // While the form is open the banner is hidden, the toggle button shows a red square,
            // the date picker is disabled and the page background turns cornflower blue;
            // ShowObservationsListPanel reverses each of these.
            this.editGrid.IsVisible = true;
            this.sendAlertGrid.IsVisible = false;
            this.toggleObsButton.Text = "■";
            this.toggleObsButton.TextColor = Color.Red;
            this.TitleLabel.Text = Translate("NewObservation");
            this.datePicker.IsEnabled = false;
            this.ContentGrid.BackgroundColor = Color.CornflowerBlue;

            Observation obs = new Observation();

            obs.IsNeedSent = true;

            obs.DateTimeObserved = DateTime.Now;
            obs.DateTimeRecorded = DateTime.Now;
            // The copies are taken after the clears above, so the new observation starts with
            // empty media and pupil lists.
            obs.Medias = new List<Media>(this.SelectedMedias);
            obs.Pupils = new List<Pupil>(this.SelectedChildren);

            this.SelectedObservation = obs;
        }


        /// <summary>
        /// Sends every unsent observation in turn.
        /// </summary>
        private async void SendButtonClick(Object sender, System.EventArgs e)
        {
            // ToList takes a snapshot because each successful send removes the observation from
            // UnsentObservations, and removing from the live collection while enumerating it would
            // throw. Sends run one after another, each awaited.
            foreach (var observation in PortfolioViewModel.Instance.UnsentObservations.ToList())
            {
                this.SelectedObservation = observation;
                await SendSelectedObservation();
            }
        }

        /// <summary>
        /// Posts SelectedObservation, which must be set first. With a connection it shows a loading
        /// dialog, posts the observation with its media files, and on a "data" answer updates the
        /// media, deletes the local copy and returns to the list. Without a connection it only
        /// shows a toast and leaves the observation queued.
        /// </summary>
        private async Task SendSelectedObservation()
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                // Focus is dropped before posting so the on-screen keyboard closes.
                if (this.titleEntry.IsFocused || this.commentEntry.IsFocused)
                {
                    Debug.WriteLine("DEFOCUSING");
                    this.titleEntry.Unfocus();
                    this.commentEntry.Unfocus();
                }

                // The completion time set here is replaced by the server's value on success.
                this.SelectedObservation.DateTimeCompleted = DateTime.Now;
                ObservableCollection<Observation> sendObs = new ObservableCollection<Observation>();
                // put in a collection for serialisation(as that's what REST service will expect - a collection
                sendObs.Add(this.SelectedObservation);
                try
                {
                    // The loading dialog is disposed when the using block ends, so it closes on
                    // every path out of it.
                    using (var loading = Acr.UserDialogs.UserDialogs.Instance.Loading(Translate("SendingObservation")))
                    {
                        var jsonObs = JsonConvert.SerializeObject(sendObs);
                        try
                        {
                            var result = await NetHttp.Instance.CallPost("observation", jsonObs, this.SelectedObservation.Medias.ToArray());
                            // The result is read as a dictionary; a missing "data" key or a value
                            // that is not a string both give null and end in the not-sent toast.
                            var responseObs = result.ContainsKey("data") ? result["data"] as string : null;

                            if (responseObs != null)
                            {
                                // The request body is a one-element collection, but the response
                                // is read back as a single Observation. Its Medias list becomes the
                                // lookup source for the local media below.
                                Observation respObs = JsonConvert.DeserializeObject<Observation>(responseObs);
                                Debug.WriteLine(responseObs.ToString());
                                // look up media from what is sent back
                                Dictionary<String, Media> observationMediaGuidMap = new Dictionary<string, Media>();
                                foreach (Media m in respObs.Medias)
                                {
                                    // Dictionary.Add throws on a repeated file name. The exception
                                    // propagates to the outer catch, which reports the observation
                                    // as not sent, and the local observation is kept.
                                    observationMediaGuidMap.Add(m.FileName, m);
                                }

                                // remove all the existing media as done with a guid map  (match for thumbnails)
                                foreach (Media m in this.SelectedObservation.Medias)
                                {
                                    // Matching is by FileName, the name this device stored, such
                                    // as a GUID plus ".jpg".
                                    Media responseMedia;
                                    // update the current media if there there is a matching file in the response
                                    if (observationMediaGuidMap.TryGetValue(m.FileName, out responseMedia))
                                    {
                                        // A matched local media takes the file name the server
                                        // assigned.
                                        m.MediaFileName = responseMedia.MediaFileName;
                                    }
                                    else
                                    {
                                        // The server keeps its own copy, so the local file,
                                        // thumbnail and row go.
                                        DatabaseManager.DeleteMedia(m);
                                    }
                                }

                                // The local observation takes the server's completion time before
                                // it is deleted.
                                this.SelectedObservation.DateTimeCompleted = respObs.DateTimeCompleted;

                                // The local record is deleted only after the server has answered.
                                // On a null response, an exception or no connection, it stays in
                                // the database and remains in the unsent list for another try.
                                DatabaseManager.DeleteObservation(this.SelectedObservation);
                                PortfolioViewModel.Instance.UnsentObservations.Remove(this.SelectedObservation);
                                // Clears the form and reloads the list state before the success
                                // toast shows.
                                this.ResetFields();
                                loading.Hide();
                                this.ShowObservationsListPanel();
                                ToastConfig.Instance.SetMessageTextColor(System.Drawing.Color.Green);
                                UserDialogs.Instance.Toast(
                                    Translate("ObservationSent"));
                                // we don't show the observation being sent (not needed really) we simply show the confirmation
                            }
                            else
                            {
                                loading.Hide();
                                ToastConfig.Instance.SetMessageTextColor(System.Drawing.Color.Red);
                                UserDialogs.Instance.Toast(
                                    Translate("ObservationNotSent"));
                            }
                        }
                        catch (HttpIOException ex)
                        {
                            // An HTTP failure shows the exception's message in an alert, and the
                            // observation stays queued.
                            loading.Hide();
                            await DisplayAlert(Translate("ObservationNotSent"),
                                ex.Message,
                                Translate("OK"));
                        }
                        catch (Exception ex)
                        {
                            loading.Hide();
                            await DisplayAlert(Translate("ObservationNotSent"),
                                ex.Message,
                                Translate("OK"));
                        }

                    }
                }
                catch (Exception ex)
                {
                    // Reached when serialising or opening the loading dialog throws, which happens
                    // outside the inner try; a loading dialog is obtained here only to hide it.
                    UserDialogs.Instance.Loading().Hide();
                    await DisplayAlert(Translate("ObservationNotSent"),
                        ex.Message,
                        Translate("OK"));
                }

                return;
            }
            else
            {
                // Offline, nothing is posted, the observation stays in the database and the unsent
                // list, and a red toast explains why.
                UserDialogs.Instance.Loading().Hide();
                ToastConfig.Instance.SetMessageTextColor(System.Drawing.Color.Red);
                UserDialogs.Instance.Toast(
                    Translate("NoConnection")
                );
            }
        }

        async void saveButton_Clicked(Object sender, EventArgs e)
        {
            // Unfocusing first closes the keyboard and ends any edit still in progress in the
            // entries.
            if (this.titleEntry.IsFocused || this.commentEntry.IsFocused)
            {
                Debug.WriteLine("DEFOCUSING");
                this.titleEntry.Unfocus();
                this.commentEntry.Unfocus();
            }

            // The observed and recorded times both come from the picker, not from the clock.
            DateTime currentDateTime = this.datePicker.Date;

            Observation obs = new Observation();

            obs.IsNeedSent = true;

            // Null text in either entry becomes an empty string, so the observation never carries
            // a null title or comment.
            obs.Title = this.titleEntry.Text == null ? "" : this.titleEntry.Text;
            obs.ObservationText = this.commentEntry.Text == null ? "" : this.commentEntry.Text;

            obs.Title = this.titleEntry.Text == null ? "" : this.titleEntry.Text;
            obs.ObservationText = this.commentEntry.Text == null ? "" : this.commentEntry.Text;
            obs.DateTimeObserved = currentDateTime;
            obs.DateTimeRecorded = currentDateTime;
            // These are copies: ResetFields clears the page's collections right after saving.
            obs.Medias = new List<Media>(this.SelectedMedias);
            obs.Pupils = new List<Pupil>(this.SelectedChildren);

            this.SelectedObservation = obs;

            // Saving leaves IsNeedSent true, so the observation stays in the unsent list until a
            // send succeeds and deletes it.
            DatabaseManager.SaveObservation(this.SelectedObservation);
            PortfolioViewModel.Instance.UnsentObservations.Add(this.SelectedObservation);

            // Resetting before the send clears the form and hides it; the observation keeps its
            // own copies of the media and pupil lists.
            this.ResetFields();

            // Sends every queued observation, not only this one; the call is not awaited, so this
            // handler returns while the posts are still running.
            SendButtonClick(sender, e);
        }

        protected override async void OnAppearing()
        {
            // Base handling runs first, then the page's own checks.
            base.OnAppearing();
            // The banner is refreshed on every appearance, whatever the picker date; an open form
            // stays open, e.g. after tagging children.
            if (!this.editGrid.IsVisible && DateTime.Now.Date.Equals(this.datePicker.Date))
            {
                ShowObservationsListPanel();
            }
            // Passing this and null goes through the event-shaped overload; the list is reloaded
            // only if a pull to refresh cleared it.
            this.RefreshObservationList(this, null);
            return;
        }

        // clear the values in this form after posting observation
        private void ResetFields()
        {
            // The picker goes back to today in black, matching the colour SetTranslations uses
            // when the date is today.
            this.datePicker.TextColor = Color.Black;
            this.datePicker.Date = DateTime.Now;

            this.titleEntry.Text = "";
            this.commentEntry.Text = "";
            this.SelectedMedias.Clear();
            this.SelectedChildren.Clear();

            ToastConfig.Instance.SetMessageTextColor(System.Drawing.Color.Green);
            // Not awaited; with ItemsSource in place it only updates the banner and offline bar
            // before the panel is shown.
            this.RefreshObservationList();

            this.ShowObservationsListPanel();
        }

        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // CallerMemberName fills in the calling property's name, so the SelectedChildren
            // setter raises "SelectedChildren"; the base BindableObject then notifies the bindings
            // on this page.
            Debug.WriteLine("ObservationListPage TRIGGERED");
            base.OnPropertyChanged(propertyName);
        }
    }
}
