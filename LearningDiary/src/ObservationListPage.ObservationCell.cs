/*
 * Builds in code the card cell for one observation: a header with author and date, a title, the
 * comment text, a wrapping strip of media thumbnails, a separator line and a four-slot action bar.
 * All shown text, icons, media and media visibility come from bindings on the cell's binding
 * context, so the bound item must expose every property path named here (ByColonText, ObsAuthor,
 * ObsDate, Medias, HasMedias, LikeIcon and the rest). Taps on the action bar are routed to page
 * handlers such as LikeClicked and commentsClicked. The font size is read once through
 * FindStaticResource, and each media item is built by CreateMediaItemView through a DataTemplate.
 */
using System;

using Xamarin.Forms;
using Acr.UserDialogs;

using XLabs.Forms.Controls;
using Xamarin;
using XLabs.Forms.Behaviors;
using FFImageLoading.Forms;
using Xamarin.Forms.Xaml;
using System.ComponentModel;

namespace LearningDiary
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ObservationListPage : LearningDiaryBasePage, INotifyPropertyChanged
    {
        /// <summary>
        /// Looks first in the page's own resource dictionary and only falls back to the
        /// application-wide resources when the page has none or lacks the key; the fallback indexer
        /// throws if the key is missing there too.
        /// </summary>
        private object FindStaticResource(string key)
        {
            object value;
            if (Resources != null && Resources.TryGetValue(key, out value))
                return value;
            return Application.Current.Resources[key];
        }

        private ViewCell CreateObservationCell()
        {
            // The cast unboxes the resource, so the "FontSize15" entry must hold a double or this
            // throws InvalidCastException; the value is read once and shared by every label in the
            // cell.
            double fontSize15 = (double)FindStaticResource("FontSize15");

            // Header: author and date
            var byLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = fontSize15,
                TextColor = Color.Black
            };
            byLabel.SetBinding(Label.TextProperty, "ByColonText");

            var authorLabel = new Label
            {
                FontSize = fontSize15,
                TextColor = Color.Black
            };
            authorLabel.SetBinding(Label.TextProperty, "ObsAuthor");
            Grid.SetRow(authorLabel, 1);
            Grid.SetColumn(authorLabel, 0);

            var authorStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                MinimumHeightRequest = 24d
            };
            // Column 0 has star width, so the author part takes whatever space the date part
            // leaves over.
            Grid.SetColumn(authorStack, 0);
            authorStack.Children.Add(byLabel);
            authorStack.Children.Add(authorLabel);

            var onLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = fontSize15,
                TextColor = Color.Black
            };
            onLabel.SetBinding(Label.TextProperty, "OnColonText");

            var dateLabel = new Label
            {
                FontSize = fontSize15,
                TextColor = Color.Black
            };
            dateLabel.SetBinding(Label.TextProperty, "ObsDate");

            var dateStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                MinimumHeightRequest = 24d
            };
            // Column 1 is auto-sized, so the date keeps its natural width at the right edge of the
            // header.
            Grid.SetColumn(dateStack, 1);
            dateStack.Children.Add(onLabel);
            dateStack.Children.Add(dateLabel);

            // Neither stack sets a row, so both sit in the header grid's single default row.
            var headerGrid = new Grid { MinimumHeightRequest = 24d };
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            headerGrid.Children.Add(authorStack);
            headerGrid.Children.Add(dateStack);

            // Title
            var titleLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = fontSize15,
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.FillAndExpand,
                MinimumHeightRequest = 24d
            };
            titleLabel.SetBinding(Label.TextProperty, "ObsTitle");

            // Comment
            var commentLabel = new ExtendedLabel
            {
                FontSize = fontSize15,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            commentLabel.SetBinding(Label.TextProperty, "ObsComment");

            var commentStack = new StackLayout { VerticalOptions = LayoutOptions.FillAndExpand };
            commentStack.Children.Add(commentLabel);

            // Media
            var mediaListView = new WrapView
            {
                BackgroundColor = Color.White,
                Spacing = 10d
            };
            // Each element of the bound Medias collection becomes one item in the wrap view.
            mediaListView.SetBinding(WrapView.ItemsSourceProperty, "Medias");
            mediaListView.SetValue(WrapView.OrientationProperty, StackOrientation.Horizontal);
            // The template calls CreateMediaItemView once for each item, so that method defines
            // how a single thumbnail looks.
            mediaListView.SetValue(WrapView.ItemTemplateProperty, new DataTemplate(CreateMediaItemView));

            var mediaStack = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                MinimumHeightRequest = 150d,
                Orientation = StackOrientation.Horizontal
            };
            // Binding visibility to HasMedias hides the whole 150-unit strip for observations with
            // no media, instead of leaving an empty gap.
            mediaStack.SetBinding(VisualElement.IsVisibleProperty, "HasMedias");
            mediaStack.Children.Add(mediaListView);

            var contentStack = new StackLayout
            {
                Padding = new Thickness(5d),
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            // Row 0 of the card grid is auto-height, so this stack's content decides how tall the
            // card is.
            Grid.SetRow(contentStack, 0);
            contentStack.Children.Add(headerGrid);
            contentStack.Children.Add(titleLabel);
            contentStack.Children.Add(commentStack);
            contentStack.Children.Add(mediaStack);

            var separator = new BoxView
            {
                Color = Color.Gray,
                HorizontalOptions = LayoutOptions.Fill,
                HeightRequest = 1d
            };
            Grid.SetRow(separator, 1);

            // Action bar
            var likeImage = new CachedImage
            {
                Aspect = Aspect.AspectFit,
                WidthRequest = 30d,
                HeightRequest = 30d,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            likeImage.SetBinding(CachedImage.SourceProperty, "LikeIcon");
            // Each call creates its own recognizer, so every cell gets its own tap handler
            // pointing at the same page method.
            var likeTap = new TapGestureRecognizer();
            likeTap.Tapped += LikeClicked;
            likeImage.GestureRecognizers.Add(likeTap);

            var commentImage = new CachedImage
            {
                Aspect = Aspect.AspectFit,
                WidthRequest = 30d,
                HeightRequest = 30d,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            commentImage.SetBinding(CachedImage.SourceProperty, "CommentIcon");

            var commentsCountLabel = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                Font = Font.SystemFontOfSize(17),
                TextColor = Color.Blue
            };
            commentsCountLabel.SetBinding(Label.TextProperty, "CommentsCountDescription");

            var commentsStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(commentsStack, 1);
            // The tap is attached to the whole stack, so tapping either the comment icon or the
            // count label raises commentsClicked.
            var commentsTap = new TapGestureRecognizer();
            commentsTap.Tapped += commentsClicked;
            commentsStack.GestureRecognizers.Add(commentsTap);
            commentsStack.Children.Add(commentImage);
            commentsStack.Children.Add(commentsCountLabel);

            var nextStepsImage = new CachedImage
            {
                Aspect = Aspect.AspectFit,
                WidthRequest = 30d,
                HeightRequest = 30d,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            nextStepsImage.SetBinding(CachedImage.SourceProperty, "NextStepsIcon");
            // The like image sets no column and so stays in column 0, and the comments stack is in
            // column 1, which puts next steps in the third slot.
            Grid.SetColumn(nextStepsImage, 2);
            var nextStepsTap = new TapGestureRecognizer();
            nextStepsTap.Tapped += nextStepClicked;
            nextStepsImage.GestureRecognizers.Add(nextStepsTap);

            var assessmentsImage = new CachedImage
            {
                Aspect = Aspect.AspectFit,
                WidthRequest = 30d,
                HeightRequest = 30d,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            assessmentsImage.SetBinding(CachedImage.SourceProperty, "AssessmentsIcon");
            // Assessments takes the fourth and last of the action columns.
            Grid.SetColumn(assessmentsImage, 3);
            var assessmentsTap = new TapGestureRecognizer();
            assessmentsTap.Tapped += assessmentsClicked;
            assessmentsImage.GestureRecognizers.Add(assessmentsTap);

            // The 3-unit top and bottom padding keeps the 30-unit icons clear of the 40-unit row
            // edges.
            var actionGrid = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0d, 3d, 0d, 3d)
            };
            Grid.SetRow(actionGrid, 2);
            // Four equal star columns split the width evenly; on a 360-unit wide card each action
            // slot gets 90 units.
            actionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            actionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            actionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            actionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            actionGrid.Children.Add(likeImage);
            actionGrid.Children.Add(commentsStack);
            actionGrid.Children.Add(nextStepsImage);
            actionGrid.Children.Add(assessmentsImage);

            // Card
            var cardGrid = new Grid
            {
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            // Rows are: content sized to fit, a fixed 1-unit row holding the separator, and a
            // fixed 40-unit action bar.
            cardGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            cardGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
            cardGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
            cardGrid.Children.Add(contentStack);
            cardGrid.Children.Add(separator);
            cardGrid.Children.Add(actionGrid);

            // The gray grid with 1-unit padding shows behind the white card only at its edges,
            // drawing a 1-unit gray border.
            var borderGrid = new Grid
            {
                BackgroundColor = Color.Gray,
                Padding = new Thickness(1d),
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            borderGrid.Children.Add(cardGrid);

            // The 10-unit white padding sets the gap between neighbouring cards in the list.
            var outerGrid = new Grid
            {
                Padding = new Thickness(10d),
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            outerGrid.Children.Add(borderGrid);

            // A new cell and view tree is built on every call, so no views are shared between
            // cells.
            return new ViewCell { View = outerGrid };
        }
    }
}
