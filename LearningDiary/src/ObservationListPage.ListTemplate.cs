/*
 * Builds in code the item template for the observation list. Each item is a white card with a thin
 * gray outline. It shows an author and date header, a title, the comment text, an optional
 * horizontal strip of cached images and a four-column bar of tappable feedback icons. Texts and
 * icons are bound through TemplateBinding to paths under BindingContext; the nested media template
 * binds ImageFullPath directly. Taps on the icons go to the page's LikeClicked, commentsClicked,
 * nextStepClicked and assessmentsClicked handlers.
 */
using FFImageLoading.Forms;
using System;
using System.ComponentModel;
using Xamarin.Forms;
using XLabs.Forms.Controls;

namespace LearningDiary
{
    public partial class ObservationListPage : LearningDiaryBasePage, INotifyPropertyChanged
    {
        #region Data templates

        /// <summary>
        /// Looks in the page's own Resources first and falls back to the application-wide
        /// dictionary, so a page can override a shared size. The value is unboxed, so it must be
        /// stored as a double. An int such as 15 would fail the cast.
        /// </summary>
        double GetResourceFontSize(string key)
        {
            object value;
            // Resources can be null when the page defines no dictionary, so it is checked before
            // TryGetValue.
            if (Resources != null && Resources.TryGetValue(key, out value))
                return (double)value;
            // No lookup guard here: if neither dictionary holds the key, the application indexer
            // throws rather than returning a default size.
            return (double)Application.Current.Resources[key];
        }

        /// <summary>
        /// The lambda below is a factory that runs once per created item. Each item therefore gets
        /// its own view tree and its own tap recognizers, all wired to the same page handlers.
        /// </summary>
        DataTemplate LoadDataTemplate()
        {
            DataTemplate template = new DataTemplate(() =>
            {
                // Read inside the factory, so a change to the resource only affects items created
                // after the change.
                var fontSize = GetResourceFontSize("FontSize15");

                #region Main frame 

                // The outer grid pads by 10 with white. The inner grid's gray background shows
                // through its 1-unit padding around the white body, which draws a one-unit
                // outline.
                var frame = new Grid() { BackgroundColor = Color.White, Padding = new Thickness(10) };
                var border = new Grid() { BackgroundColor = Color.Gray, Padding = new Thickness(1) };

                var row = new RowDefinition() { Height = new GridLength(0, GridUnitType.Auto) };
                // Row 0 sizes to its content, row 1 is the 1-unit divider and row 2 is the 40-unit
                // feedback bar. The stack, divider and feedback grid are placed into rows 0, 1 and
                // 2 to match.
                var body = new Grid() { RowDefinitions = new RowDefinitionCollection() { row, new RowDefinition() { Height = new GridLength(1, GridUnitType.Absolute) }, new RowDefinition() { Height = new GridLength(40, GridUnitType.Absolute) } }, BackgroundColor = Color.White };

                var stack = new StackLayout() { Padding = new Thickness(5), VerticalOptions = LayoutOptions.FillAndExpand };
                Grid.SetRow(stack, 0);

                #endregion

                #region Header

                // The author column takes the remaining width (star). The date column takes only
                // its natural width (Auto), so the date stays right-aligned and the author is
                // squeezed first on narrow items.
                var colHeader = new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) };
                var colHeaderDate = new ColumnDefinition() { Width = new GridLength(0, GridUnitType.Auto) };
                var header = new Grid() { MinimumHeightRequest = 24 };
                header.ColumnDefinitions.Add(colHeader);
                header.ColumnDefinitions.Add(colHeaderDate);

                #region time

                var stackTime = new StackLayout() { Orientation = StackOrientation.Horizontal, Padding = new Thickness(0), MinimumHeightRequest = 24 };
                Grid.SetColumn(stackTime, 0);

                // The bold label shows the bound prefix text and the next label shows the author.
                // Both sit side by side in the horizontal stack placed in header column 0.
                var lblByColon = new Label() { FontSize = fontSize, FontAttributes = FontAttributes.Bold };
                lblByColon.SetBinding(Label.TextProperty, new TemplateBinding("BindingContext.ByColonText"));
                lblByColon.TextColor = Color.Black;
                stackTime.Children.Add(lblByColon);

                var lblStaff = new Label() { FontSize = fontSize };
                lblStaff.SetBinding(Label.TextProperty, new TemplateBinding("BindingContext.ObsAuthor"));
                lblStaff.TextColor = Color.Black;
                Grid.SetRow(lblStaff, 1);
                Grid.SetColumn(lblStaff, 0);
                stackTime.Children.Add(lblStaff);

                header.Children.Add(stackTime);

                var stackTimeHost = new StackLayout() { Orientation = StackOrientation.Horizontal, Padding = new Thickness(0), MinimumHeightRequest = 24 };
                Grid.SetColumn(stackTimeHost, 1);

                // The same prefix-plus-value pattern is used for the date, which sits in header
                // column 1.
                var lblOnColon = new Label() { FontSize = fontSize, FontAttributes = FontAttributes.Bold };
                lblOnColon.SetBinding(Label.TextProperty, new TemplateBinding("BindingContext.OnColonText"));
                lblOnColon.TextColor = Color.Black;
                stackTimeHost.Children.Add(lblOnColon);

                var lblTitle = new Label() { FontSize = fontSize };
                lblTitle.TextColor = Color.Black;
                lblTitle.SetBinding(Label.TextProperty, new TemplateBinding("BindingContext.ObsDate"));
                stackTimeHost.Children.Add(lblTitle);

                header.Children.Add(stackTimeHost);
                stack.Children.Add(header);

                #endregion

                #endregion

                #region Body

                // FillAndExpand lets the title take spare vertical space in the stack.
                // MinimumHeightRequest keeps it at least 24 units tall.
                var lblObsTitle = new Label() { FontSize = fontSize, FontAttributes = FontAttributes.Bold };
                lblObsTitle.TextColor = Color.Black;

                lblObsTitle.SetBinding(Label.TextProperty, new TemplateBinding("BindingContext.ObsTitle"));
                lblObsTitle.SetValue(Label.VerticalOptionsProperty, LayoutOptions.FillAndExpand);
                lblObsTitle.MinimumHeightRequest = 24;
                stack.Children.Add(lblObsTitle);

                var comment = new StackLayout() { VerticalOptions = LayoutOptions.FillAndExpand };

                // An ExtendedLabel from XLabs holds the comment text. It is wrapped in its own
                // expanding StackLayout.
                var lblObsComment = new ExtendedLabel() { FontSize = fontSize, VerticalOptions = LayoutOptions.FillAndExpand };
                lblObsComment.SetBinding(ExtendedLabel.TextProperty, new TemplateBinding("BindingContext.ObsComment"));
                comment.Children.Add(lblObsComment);

                stack.Children.Add(comment);

                #region Images

                // The whole image strip is shown or hidden by HasMedias. When shown, it asks for
                // at least 150 units of height.
                var mediaView = new StackLayout() { VerticalOptions = LayoutOptions.FillAndExpand, MinimumHeightRequest = 150, Orientation = StackOrientation.Horizontal };
                mediaView.SetBinding(StackLayout.IsVisibleProperty, new TemplateBinding("BindingContext.HasMedias"));
                // The WrapView creates one child per element of the bound Medias collection, using
                // the nested template below with 10 units of spacing.
                var MediaListView = new WrapView()
                {
                    Spacing = 10,
                    Orientation = StackOrientation.Horizontal,
                    BackgroundColor = Color.White,
                    ItemTemplate = new DataTemplate(() =>
                    {
                        var template = new StackLayout() { BackgroundColor = Color.White, Orientation = StackOrientation.Vertical };

                        // Images are cached for 60 days. DownsampleToViewSize decodes them at the
                        // displayed size rather than full resolution, which keeps memory down when
                        // many items are visible.
                        var image = new CachedImage
                        {
                            CacheDuration = TimeSpan.FromDays(60),
                            DownsampleToViewSize = true,

                        };
                        // This path has no BindingContext prefix, unlike the outer template's
                        // bindings.
                        image.SetBinding(CachedImage.SourceProperty, new TemplateBinding("ImageFullPath"));
                        template.Children.Add(image);


                        return template;
                    })
                };
                MediaListView.SetBinding(WrapView.ItemsSourceProperty, new TemplateBinding("BindingContext.Medias"));
                mediaView.Children.Add(MediaListView);
                stack.Children.Add(mediaView);

                #endregion

                body.Children.Add(stack);

                #endregion

                #region feedback

                var divider = new BoxView() { Color = Color.Gray, HorizontalOptions = LayoutOptions.Fill, HeightRequest = 1 };
                Grid.SetRow(divider, 1);
                body.Children.Add(divider);

                // Four equal star columns split the bar evenly, so a 320-unit-wide body gives each
                // icon an 80-unit cell. Like, comments, next steps and assessments go into columns
                // 0 to 3 in that order.
                var stackFeedback = new Grid() { ColumnDefinitions = new ColumnDefinitionCollection() { new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) }, new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) }, new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) }, new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) } } };
                // Row 2 is the fixed 40-unit row. The 3-unit top and bottom padding leaves 34
                // units, enough for the 30-unit icons.
                Grid.SetRow(stackFeedback, 2);
                stackFeedback.VerticalOptions = LayoutOptions.FillAndExpand;
                stackFeedback.Padding = new Thickness(0, 3, 0, 3);

                #region Like

                // No column is set, so the like icon falls into the default column 0. AspectFit
                // keeps the bound icon's proportions inside its 30 by 30 box.
                var like = new CachedImage();
                like.SetBinding(CachedImage.SourceProperty, new TemplateBinding("BindingContext.LikeIcon"));
                like.Aspect = Aspect.AspectFit;
                like.WidthRequest = 30;
                like.HeightRequest = 30;
                like.VerticalOptions = LayoutOptions.Center;
                like.HorizontalOptions = LayoutOptions.Center;
                var tapGestureLike = new TapGestureRecognizer();
                tapGestureLike.Tapped += LikeClicked;
                like.GestureRecognizers.Add(tapGestureLike);
                stackFeedback.Children.Add(like);
                #endregion

                #region Comments

                // The tap recognizer is attached to the StackLayout rather than to the icon.
                // Tapping either the comment icon or the count text therefore raises
                // commentsClicked.
                var comments = new StackLayout() { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
                Grid.SetColumn(comments, 1);

                var tapGestureComment = new TapGestureRecognizer();
                tapGestureComment.Tapped += commentsClicked;
                comments.GestureRecognizers.Add(tapGestureComment);

                var commentIcon = new CachedImage
                {
                    Aspect = Aspect.AspectFit,
                    WidthRequest = 30,
                    HeightRequest = 30,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                };
                commentIcon.SetBinding(CachedImage.SourceProperty, new TemplateBinding("BindingContext.CommentIcon"));
                comments.Children.Add(commentIcon);

                var commentCount = new Label() { VerticalOptions = LayoutOptions.Center, TextColor = Color.Blue };
                commentCount.SetBinding(Label.TextProperty, new TemplateBinding("BindingContext.CommentsCountDescription"));
                // The count's font is fixed at 17 through FontTypeConverter, unlike the other
                // labels, which use the FontSize15 resource.
                commentCount.SetValue(Label.FontProperty, new FontTypeConverter().ConvertFromInvariantString("17"));

                comments.Children.Add(commentCount);

                stackFeedback.Children.Add(comments);

                #endregion

                #region next steps

                var nextStep = new CachedImage
                {
                    Aspect = Aspect.AspectFit,
                    WidthRequest = 30,
                    HeightRequest = 30,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                };
                // This is bound to the NextStepsIcon path and placed in column 2. Its own
                // recognizer raises nextStepClicked.
                nextStep.SetBinding(CachedImage.SourceProperty, new TemplateBinding("BindingContext.NextStepsIcon"));
                Grid.SetColumn(nextStep, 2);
                var tapGestureNextStep = new TapGestureRecognizer();
                tapGestureNextStep.Tapped += nextStepClicked;
                nextStep.GestureRecognizers.Add(tapGestureNextStep);
                stackFeedback.Children.Add(nextStep);

                #endregion

                #region actions

                var assessments = new CachedImage
                {
                    Aspect = Aspect.AspectFit,
                    WidthRequest = 30,
                    HeightRequest = 30,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                };
                // This is bound to the AssessmentsIcon path and placed in column 3. Its own
                // recognizer raises assessmentsClicked.
                assessments.SetBinding(CachedImage.SourceProperty, new TemplateBinding("BindingContext.AssessmentsIcon"));
                Grid.SetColumn(assessments, 3);
                var tapGestureAssessments = new TapGestureRecognizer();
                tapGestureAssessments.Tapped += assessmentsClicked;
                assessments.GestureRecognizers.Add(tapGestureAssessments);

                stackFeedback.Children.Add(assessments);
                #endregion

                body.Children.Add(stackFeedback);

                #endregion

                // The nesting order body, then border, then frame produces the padded, outlined
                // card. The frame is the root view the factory returns for each item.
                border.Children.Add(body);
                frame.Children.Add(border);

                return frame;
            });
            // Only the template is returned here; no views exist until the consuming list asks the
            // factory for an item.
            return template;
        }
        #endregion
    }
}
