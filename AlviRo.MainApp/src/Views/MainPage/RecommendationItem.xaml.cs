/*
 * Shows a rotating banner of marquee pictures with a row of dot indicators. SetMarqueeItem hands
 * the list to a MarqueeDownloader. When the download completes, one image and one dot are added
 * for each marquee, the first dot is lit and a 4-second timer starts. The code treats the last
 * child of ItemContainer as the picture on top. Going forward fades that picture out and moves it
 * to the bottom, and going back lifts the bottom picture to the top and fades it in. Each finished
 * fade moves the lit dot and restarts the timer, and tapping the top picture opens its app's
 * detail page.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using Microsoft.Phone.Controls;
using AlviRo.Model;
using AlviRo.Components;

namespace AlviRo.MainApp.Views.MainPage
{
    public partial class RecommendationItem : UserControl
    {

        public List<Marquee> MarqueeList { get; set; }

        public event EventHandler OnNavigation;

        Storyboard timer;

        private MarqueeDownloader marqueeDownloader;

        /// <summary>
        /// Number of marquees from the last non-empty SetMarqueeItem call; ItemCount - 1 is the
        /// index of the top image.
        /// </summary>
        private int ItemCount;
        /// <summary>
        /// Index of the lit dot, kept within 0 to ItemCount - 1 by wrap-around.
        /// </summary>
        private int selectedIndex;

        public RecommendationItem()
        {
            InitializeComponent();
            this.MarqueeList = new List<Marquee>();
            this.ItemContainer.MouseLeftButtonUp += new MouseButtonEventHandler(RecommendationItem_MouseLeftButtonUp);
            marqueeDownloader = new MarqueeDownloader();
            marqueeDownloader.DownloadCompleted += new EventHandler(marqueeDownloader_DownloadCompleted);
        }

        void marqueeDownloader_DownloadCompleted(object sender, EventArgs e)
        {
            // Builds the images from MarqueeList rather than the sender. Each image carries its
            // Marquee as DataContext so that a tap can find the ID.
            foreach (Marquee marq in MarqueeList)
            {
                var img = new Image();
                img.Source = marq.Pic;
                img.Width = 420;
                img.DataContext = marq;
                this.ItemContainer.Children.Add(img);
                this.SignalContainer.Children.Add(this.CreateSignal());
            }


            if (MarqueeList.Count > 0)
            {
                // Lights the first dot. The guard is needed because with no marquees there is no
                // child at index 0.
                var signal = this.SignalContainer.Children[0] as Ellipse;
                signal.Fill = new SolidColorBrush { Color = Colors.Orange };
            }

            ControlBar.Visibility = System.Windows.Visibility.Visible;

            this.TimerStart();
        }

        public void SetMarqueeItem(List<Marquee> lists)
        {
            // An empty list is ignored, which leaves any earlier pictures and count as they were.
            if (lists.Count > 0)
            {
                MarqueeList = lists;
                this.marqueeDownloader.ProcessDownload(MarqueeList);
                ItemCount = lists.Count;
            }
        }

        private void RecommendationItem_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A drag sets isDownMoved in ManipulationDelta. The tap that ends the drag is
            // swallowed here and the flag is reset, so only a plain tap navigates.
            if (this.isDownMoved)
            {
                this.isDownMoved = false;
                return;
            }

            // The last child is the picture currently on top, so the tap opens that one.
            Image it = this.ItemContainer.Children[ItemCount - 1] as Image;
            Marquee item = it.DataContext as Marquee;

            if (item == null)
                return;

            // The ID is stored in isolated storage settings under AppDetailId and is also passed
            // in the query string.
            IsolatedStorageSettingsHelper.SetValue("AppDetailId", item.ID);

            NavigationHelper.Navigate(new Uri("/Views/AppInfo/AppInfoView.xaml?AppDetailId=" + item.ID, UriKind.Relative));

        }
        private bool playingStoryboard = false;

        public void ProcessMarquee()
        {
            // Skips while a fade is running or before any marquee exists; unlike NextTopics, it
            // leaves the timer alone.
            if (this.ItemCount == 0 || playingStoryboard)
                return;

            var img = this.ItemContainer.Children[ItemCount - 1] as Image;

            Storyboard fadeAnimation = new Storyboard();

            DoubleAnimation da = new DoubleAnimation();
            da.From = 1.0;
            da.To = 0.0;
            da.Duration = TimeSpan.FromSeconds(0.8);
            Storyboard.SetTarget(da, img);
            Storyboard.SetTargetProperty(da, new PropertyPath("Opacity"));
            fadeAnimation.Children.Add(da);

            fadeAnimation.Begin();
            // The handler is attached to a new storyboard each time, so each fade gets exactly one
            // completion call.
            fadeAnimation.Completed += new EventHandler(sb_Completed);

            this.playingStoryboard = true;
        }
        void sb_Completed(object sender, EventArgs e)
        {

            // Moves the faded-out top picture to index 0, under the others, and restores its
            // opacity, so the next picture is now on top and the moved one is ready to show again.
            var img = this.ItemContainer.Children[ItemCount - 1] as Image;

            this.ItemContainer.Children.RemoveAt(ItemCount - 1);
            this.ItemContainer.Children.Insert(0, img);
            img.Opacity = 1.0;
            img.SetValue(Canvas.TopProperty, 0.0);
            this.playingStoryboard = false;

            var signal = this.SignalContainer.Children[selectedIndex] as Ellipse;
            signal.Fill = new SolidColorBrush { Color = Colors.White };
            // Advances the lit dot with wrap-around: with 3 items it goes 0, 1, 2, 0.
            selectedIndex++;
            if (selectedIndex == this.ItemCount)
                selectedIndex = 0;

            signal = this.SignalContainer.Children[selectedIndex] as Ellipse;
            signal.Fill = new SolidColorBrush { Color = Colors.Orange };
            // Restarting the timer here makes the 4-second wait count from the end of each fade.
            this.TimerStart();
        }

        private void LayoutRoot_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            // A swipe up of more than 50 units, meaning a Y translation below -50, moves forward.
            if (e.TotalManipulation.Translation.Y < -50)
            {
                this.NextTopics();
            }
        }

        private Ellipse CreateSignal()
        {
            Ellipse signal = new Ellipse();
            signal.Height = 10;
            signal.StrokeThickness = 1;
            signal.Width = 10;
            signal.Margin = new Thickness(5, 0, 5, 0);
            signal.Fill = new SolidColorBrush { Color = Colors.White };
            return signal;
        }

        private bool isDownMoved;

        private void LayoutRoot_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            this.isDownMoved = true;


        }

        public void NextTopics()
        {
            // Before the pictures have come there is no timer and nothing to rotate. The timer is
            // stopped before the guards, so a manual Next can't have a second advance waiting
            // behind it.
            if (timer == null)
                return;
            timer.Stop();

            if (this.ItemCount == 0 || playingStoryboard)
                return;

            var img = this.ItemContainer.Children[ItemCount - 1] as Image;

            Storyboard fadeAnimation = new Storyboard();

            DoubleAnimation da = new DoubleAnimation();
            da.From = 1.0;
            da.To = 0.0;
            da.Duration = TimeSpan.FromSeconds(0.8);
            Storyboard.SetTarget(da, img);
            Storyboard.SetTargetProperty(da, new PropertyPath("Opacity"));
            fadeAnimation.Children.Add(da);

            fadeAnimation.Begin();
            fadeAnimation.Completed += new EventHandler(sb_Completed);

            this.playingStoryboard = true;

        }

        public void TimerStart()
        {
            if (timer == null)
            {
                // The timer is a storyboard whose animation holds Opacity at 1 for 4 seconds, so
                // it serves only as a delay. It is built once, which means its Completed handler
                // is attached only once.
                timer = new Storyboard();
                timer.Completed += new EventHandler(timer_Completed);

                DoubleAnimation delayAnimation = new DoubleAnimation();
                delayAnimation.From = 1.0;
                delayAnimation.To = 1.0;
                delayAnimation.Duration = TimeSpan.FromSeconds(4);
                Storyboard.SetTarget(delayAnimation, this.ItemContainer);
                Storyboard.SetTargetProperty(delayAnimation, new PropertyPath("Opacity"));
                timer.Children.Add(delayAnimation);
            }
            timer.Begin();
        }

        void timer_Completed(object sender, EventArgs e)
        {
            // Each timer expiry advances one picture, and the fade's completion starts the timer
            // again, which forms the rotation loop.
            this.NextTopics();
        }

        public void PrevTopics()
        {
            // Before the pictures have come there is no timer and nothing to rotate.
            if (timer == null)
                return;
            timer.Stop();

            if (this.ItemCount == 0 || playingStoryboard)
                return;

            // Index 0 is the bottom picture, which is the one shown when going back.
            var img = this.ItemContainer.Children[0] as Image;

            Storyboard fadeAnimation = new Storyboard();

            DoubleAnimation da = new DoubleAnimation();
            da.From = 0.0;
            da.To = 1.0;
            da.Duration = TimeSpan.FromSeconds(0.8);
            Storyboard.SetTarget(da, img);
            Storyboard.SetTargetProperty(da, new PropertyPath("Opacity"));
            fadeAnimation.Children.Add(da);

            // Moving the picture to the end puts it on top. Its opacity is set to 0 first so that
            // it fades in from invisible.
            this.ItemContainer.Children.Remove(img);
            img.Opacity = 0;
            this.ItemContainer.Children.Add(img);
            fadeAnimation.Begin();
            fadeAnimation.Completed += new EventHandler(Prevsb_Completed);

            this.playingStoryboard = true;
        }


        void Prevsb_Completed(object sender, EventArgs e)
        {

            var signal = this.SignalContainer.Children[selectedIndex] as Ellipse;
            signal.Fill = new SolidColorBrush { Color = Colors.White };
            // Steps the lit dot back, wrapping from 0 to ItemCount - 1: with 3 items it goes 0, 2,
            // 1, 0.
            selectedIndex--;
            if (selectedIndex == this.ItemCount)
                selectedIndex = 0;

            if (selectedIndex < 0)
                selectedIndex = this.ItemCount - 1;

            signal = this.SignalContainer.Children[selectedIndex] as Ellipse;
            signal.Fill = new SolidColorBrush { Color = Colors.Orange };
            // Clearing the flag lets the next Next or Prev start. The picture order needs no
            // change here because PrevTopics already moved the picture.
            this.playingStoryboard = false;
            this.TimerStart();
        }

        private void PrevAd_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.PrevTopics();
            // Marking the event handled stops the tap from bubbling on to ancestor handlers.
            e.Handled = true;
        }

        private void NextAd_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.NextTopics();
            e.Handled = true;

        }
    }
}
