/*
 * Shows banner slides as a timed carousel with previous, next and pause buttons, clickable images
 * whose links go to a caller-supplied callback, and a Skip button. The constructor filters the
 * slides, builds one dot per slide, shows the first slide, and starts the timer only when there
 * are at least two slides. Every navigation path ends in ShowSlide, which wraps the index and
 * repaints the dots. Manual steps restart the timer unless playback is paused.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace CalvoTia;

public partial class BannerPopup : Window
{
    /// <summary>
    /// Holds only slides with a non-blank ImageUrl, and is never empty once construction succeeds.
    /// </summary>
    private readonly List<BannerSlide> slides;
    private readonly Action<string> openLink;
    private readonly DispatcherTimer timer;
    /// <summary>
    /// ShowSlide keeps this in the range 0 to slides.Count - 1.
    /// </summary>
    private int currentIndex;
    private bool isPaused;

    public bool SkipRequested { get; private set; }

    public BannerPopup(IEnumerable<BannerSlide> slides, bool canClose, int intervalSeconds, Action<string> openLink)
    {
        InitializeComponent();
        this.openLink = openLink;
        this.slides = slides.Where(s => !string.IsNullOrWhiteSpace(s.ImageUrl)).ToList();

        // If no slide has an image, the constructor throws, so callers get an exception instead of
        // an empty window.
        if (this.slides.Count == 0)
        {
            throw new InvalidOperationException("Nenhum banner valido encontrado.");
        }

        BtnClose.Visibility = canClose ? Visibility.Visible : Visibility.Collapsed;
        BuildDots();
        ShowSlide(0);
        BtnPrev.Visibility = this.slides.Count > 1 ? Visibility.Visible : Visibility.Collapsed;
        BtnNext.Visibility = this.slides.Count > 1 ? Visibility.Visible : Visibility.Collapsed;
        BtnPause.Visibility = this.slides.Count > 1 ? Visibility.Visible : Visibility.Collapsed;

        // The interval is at least 2 seconds: 0 or 1 become 2, and 5 stays 5.
        timer = new DispatcherTimer
        {
            Interval = TimeSpan.FromSeconds(Math.Max(2, intervalSeconds))
        };
        timer.Tick += (_, _) => ShowSlide(currentIndex + 1);
        // Closing by X, Skip or Close stops the slides, so the closed window is let go.
        Closed += (_, _) => timer.Stop();
        // With one slide there is nothing to rotate, which matches the hidden navigation buttons.
        if (this.slides.Count > 1)
        {
            timer.Start();
        }
    }

    private void BannerImage_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        // Uses the slide shown at click time. A blank link does nothing, which matches the arrow
        // cursor that ShowSlide sets.
        var link = slides[currentIndex].LinkUrl;
        if (!string.IsNullOrWhiteSpace(link))
        {
            openLink?.Invoke(link);
        }
    }

    private void BuildDots()
    {
        DotsPanel.Children.Clear();
        // Dots are added in slide order, so a dot's child index equals the slide index that
        // ShowSlide highlights.
        for (var i = 0; i < slides.Count; i++)
        {
            DotsPanel.Children.Add(new Border
            {
                Width = 26,
                Height = 4,
                Margin = new Thickness(3, 0, 3, 0),
                Background = new SolidColorBrush(Color.FromArgb(112, 224, 180, 88))
            });
        }
    }

    private void ShowSlide(int index)
    {
        // Wraps in both directions. With 3 slides, -1 gives ((-1 % 3) + 3) % 3 = 2, and 3 gives 0.
        // Adding Count handles the negative remainders C# returns.
        currentIndex = ((index % slides.Count) + slides.Count) % slides.Count;
        var slide = slides[currentIndex];
        BannerImage.Cursor = string.IsNullOrWhiteSpace(slide.LinkUrl) ? Cursors.Arrow : Cursors.Hand;

        // Each display builds a new BitmapImage. A relative or malformed ImageUrl makes the Uri
        // constructor throw.
        BannerImage.Source = new BitmapImage(new Uri(slide.ImageUrl, UriKind.Absolute));
        for (var i = 0; i < DotsPanel.Children.Count; i++)
        {
            if (DotsPanel.Children[i] is Border dot)
            {
                // Only the current dot gets the opaque colour; the others use the same colour at
                // alpha 112.
                dot.Background = i == currentIndex
                    ? new SolidColorBrush(Color.FromRgb(224, 180, 88))
                    : new SolidColorBrush(Color.FromArgb(112, 224, 180, 88));
            }
        }
    }

    private void BtnClose_Click(object sender, RoutedEventArgs e) => Close();
    private void BtnPrev_Click(object sender, RoutedEventArgs e)
    {
        // Restarts the timer before stepping, so the newly shown slide gets a full interval.
        RestartTimer();
        ShowSlide(currentIndex - 1);
    }

    private void BtnNext_Click(object sender, RoutedEventArgs e)
    {
        RestartTimer();
        ShowSlide(currentIndex + 1);
    }

    private void RestartTimer()
    {
        // Skips the restart when the timer was never started (one slide) or is paused, so a manual
        // step does not resume playback.
        if (slides.Count <= 1 || isPaused)
        {
            return;
        }

        timer.Stop();
        timer.Start();
    }

    private void BtnPause_Click(object sender, RoutedEventArgs e)
    {
        if (slides.Count <= 1)
        {
            return;
        }

        // The button label names the action the next click will perform.
        isPaused = !isPaused;
        if (isPaused)
        {
            timer.Stop();
            BtnPause.Content = "PLAY";
        }
        else
        {
            timer.Start();
            BtnPause.Content = "PAUSE";
        }
    }

    private void BtnSkip_Click(object sender, RoutedEventArgs e)
    {
        // Set before Close, so code that reads it after the window closes can tell Skip apart from
        // the close button.
        SkipRequested = true;
        Close();
    }

    private void Window_MouseDown(object sender, MouseButtonEventArgs e)
    {
        if (e.ChangedButton == MouseButton.Left)
        {
            // Left-button presses drag the window; any exception from DragMove is ignored.
            try { DragMove(); }
            catch { }
        }
    }

    public class BannerSlide
    {
        public string ImageUrl { get; set; } = "";
        public string LinkUrl { get; set; } = "";
    }
}
