/*
 * Builds one WPF row element per watched account from a WatchRowModel. BuildRow sends a row to
 * BuildKeyProblemRow when its status carries a non-"ok" state. Otherwise it lays out a
 * fixed-column grid: status bar, avatar, identity, map location, server, online time, then
 * controls. Localized strings come through the caller's text lookup, and clicks are forwarded to
 * the caller's toggle, remove and relogin callbacks with the row. Nothing is kept between calls;
 * the only mutable state is the armed flag captured inside each remove button. Colours are hex
 * strings turned into frozen brushes by BrushOf.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;

namespace CalvoTia;

/// <summary>The Watch Accounts view's row renderer: class avatar with an online pip at its corner,
/// the character name with the SESSION badge, the character's class and level, the map thumbnail
/// and position, the server, plus the online time.
/// A roster entry whose stored key was rejected gets a dedicated needs-attention row instead.</summary>
internal static class WatchAccountsUi
{
    /// <summary>
    /// Colours stay as hex strings and are parsed on every BrushOf call; the eight-digit literals
    /// used further down carry an alpha byte in front.
    /// </summary>
    private const string Green = "#6BE0A0", Red = "#D9483B", Gold = "#E0B458", LightGold = "#F0C766", Ember = "#D2693C";
    private const string TextColor = "#F1E6D2", Muted = "#B3A58C", Dim = "#7E7160", Faded = "#8A7D6A", Line = "#4A3A27";

    /// <summary>
    /// Font families are created once and shared by every row built.
    /// </summary>
    private static readonly FontFamily Bahnschrift = new("Bahnschrift");
    private static readonly FontFamily SitkaBanner = new("Sitka Banner");
    private static readonly FontFamily Glyphs = new("Segoe MDL2 Assets");

    /// <summary>Watch-rail columns: status bar, avatar, character (name + class · level), location,
    /// server, then the online time; the controls get the remaining width.</summary>
    private static readonly double[] ColumnWidths = [4, 72, 240, 220, 80, 140];

    /// <summary>
    /// The text callback maps a resource key to a localized string, and several of those strings
    /// are format patterns. clientDirectory is only passed on to the map thumbnail lookup. Each
    /// callback is invoked with this same row from a click handler.
    /// </summary>
    public static FrameworkElement BuildRow(WatchRowModel row, Func<string, string> text, string clientDirectory,
        Action<WatchRowModel> toggleAlert, Action<WatchRowModel> remove, Action<WatchRowModel> relogin)
    {
        // The pattern matches only a non-null status whose State is not "ok", so a null State also
        // takes the key-problem row. A null status, meaning not yet resolved, falls through and
        // renders as loading.
        var status = row.Status;
        if (status is { State: not "ok" })
            return BuildKeyProblemRow(row, text, remove, relogin);

        // Dropped needs a resolved status, offline, and a recorded DroppedAt. With no status yet,
        // all three flags are false, which gives a grey bar and the loading caption.
        var resolved = status != null;
        var online = status?.Online ?? false;
        var dropped = resolved && !online && row.DroppedAt != null;
        var character = status?.Character;

        // The six fixed widths take column indices 0–5 and the star column becomes index 6 for the
        // controls; the Place indices below depend on this order.
        var grid = new Grid();
        foreach (var width in ColumnWidths)
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(width) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        // With no column set, the rectangle sits in column 0, the 4px status bar: green when
        // online, red when dropped, otherwise dark.
        grid.Children.Add(new Rectangle { Fill = BrushOf(online ? Green : dropped ? Red : "#3A3128") });

        // Class avatar with the online pip overlapping its corner.
        var avatarHost = new Grid { Width = 52, Height = 52, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
        // The frame takes the class glow colour only while online. That brush is created directly
        // rather than through BrushOf, so it is not frozen.
        var avatarFrame = new Border
        {
            Background = BrushOf("#0D0A08"),
            BorderBrush = online ? new SolidColorBrush(row.ClassGlow) : BrushOf(Line),
            BorderThickness = new Thickness(1)
        };
        // With no class icon a placeholder glyph is shown; the icon is drawn at 40% opacity while
        // offline.
        avatarFrame.Child = row.ClassIcon == null
            ? Glyph("\uE77B", 20, Dim)
            : new System.Windows.Controls.Image { Source = row.ClassIcon, Stretch = Stretch.Uniform, Margin = new Thickness(3), Opacity = online ? 1 : 0.4 };
        avatarHost.Children.Add(avatarFrame);
        // The negative right and bottom margins push the 13px pip 4px past the 52px host's corner,
        // so it overlaps the frame edge.
        var pip = new Ellipse
        {
            Width = 13, Height = 13,
            Fill = BrushOf(online ? Green : "#5C5245"),
            Stroke = BrushOf("#120E0B"), StrokeThickness = 2,
            HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Bottom,
            Margin = new Thickness(0, 0, -4, -4)
        };
        // The glow shadow is added only while online.
        if (online)
            pip.Effect = new DropShadowEffect { Color = ColorOf(Green), BlurRadius = 10, ShadowDepth = 0, Opacity = 0.9 };
        avatarHost.Children.Add(pip);
        Place(grid, avatarHost, 1);

        // Character identity: the name in the Character column, its class and level stacked
        // beneath it, then the account.
        var identity = new StackPanel { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(4, 0, 0, 0) };
        var nameLine = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal };
        // The name falls back to the login when there is no character or its name is blank. Its
        // width limit drops from 230 to 130 when the session badge follows, so both share the
        // 240px column.
        nameLine.Children.Add(new TextBlock
        {
            Text = (character != null && !string.IsNullOrWhiteSpace(character.Name) ? character.Name : row.Login),
            Foreground = BrushOf(online ? "#FFFFFF" : Faded),
            FontFamily = SitkaBanner, FontSize = 20, FontWeight = FontWeights.Bold,
            MaxWidth = row.IsSession ? 130 : 230, TextTrimming = TextTrimming.CharacterEllipsis
        });
        if (row.IsSession)
            nameLine.Children.Add(Badge(text("watch.session")));
        identity.Children.Add(nameLine);
        // The line has three states: loading until a status exists, a no-character text once
        // resolved without one, then class and level. For example, level 400 with master level 20
        // gives "400 + 20 ML", and master level 0 gives "Lv 400".
        var classLine = !resolved ? text("watch.loading")
            : character == null ? text("watch.noCharacter")
            : $"{character.ClassName} · {FormatLevel(character)}";
        identity.Children.Add(Caption(classLine, Muted, 12, null, new Thickness(0, 1, 0, 0)));
        // The account pattern takes the login as its single argument.
        identity.Children.Add(Caption(string.Format(text("watch.account"), row.Login), Dim, 11, Bahnschrift, new Thickness(0, 1, 0, 0)));
        Place(grid, identity, 2);

        // Location: the map thumbnail with the map name and position beside it.
        if (character != null)
        {
            var location = new Grid { VerticalAlignment = VerticalAlignment.Center };
            location.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            location.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            // The thumbnail sits in the auto-width column, so the labels get the rest of the
            // 220px.
            location.Children.Add(MapThumb(clientDirectory, character, online));
            var labels = new StackPanel { Margin = new Thickness(10, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center };
            // If the name lookup yields null, the map number is formatted into a fallback pattern
            // instead.
            labels.Children.Add(new TextBlock
            {
                Text = MuMapNames.Get(character.Map) ?? string.Format(text("watch.mapNumber"), character.Map),
                Foreground = BrushOf(online ? TextColor : Faded),
                FontSize = 14, FontWeight = FontWeights.Bold,
                TextTrimming = TextTrimming.CharacterEllipsis
            });
            // The X/Y position is shown only while online; offline rows show a last-map caption
            // instead.
            labels.Children.Add(Caption(
                online ? string.Format(text("watch.position"), character.X, character.Y) : text("watch.lastMap"),
                Dim, 11, Bahnschrift, new Thickness(0, 2, 0, 0)));
            Grid.SetColumn(labels, 1);
            location.Children.Add(labels);
            Place(grid, location, 3);
        }

        // Server — the resolved world's name, a dash while offline or unknown.
        Place(grid, new TextBlock
        {
            Text = (online && !string.IsNullOrWhiteSpace(status!.Server)) ? status.Server! : "—",
            Foreground = BrushOf(online ? TextColor : "#5C5245"),
            FontFamily = Bahnschrift, FontSize = 14, FontWeight = FontWeights.Bold,
            VerticalAlignment = VerticalAlignment.Center, TextTrimming = TextTrimming.CharacterEllipsis,
            Margin = new Thickness(0, 0, 8, 0)
        }, 4);

        // Online time.
        var timeline = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
        if (online)
        {
            // Online can only be true when status is non-null, so the null-forgiving operator
            // holds here. FormatDuration turns 3725 seconds into "1h 02min" and 90000 into "1d
            // 1h".
            var onlineSeconds = status!.OnlineSeconds;
            timeline.Children.Add(new TextBlock
            {
                Text = onlineSeconds.HasValue ? FormatDuration(onlineSeconds.Value) : text("watch.online"),
                Foreground = BrushOf(Green),
                FontFamily = Bahnschrift, FontSize = 19, FontWeight = FontWeights.Bold
            });
            if (onlineSeconds.HasValue)
            {
                // The start clock time is the local time now minus the online seconds. For
                // example, 5400 seconds at 14:30 gives "13:00".
                var started = DateTime.Now.AddSeconds(-onlineSeconds.Value).ToString("HH:mm");
                timeline.Children.Add(Caption(string.Format(text("watch.onlineSince"), started), Dim, 11, null, new Thickness(0, 2, 0, 0)));
            }
        }
        else if (resolved)
        {
            // This branch is resolved but offline: a red label reads dropped or offline.
            timeline.Children.Add(new TextBlock
            {
                Text = text(dropped ? "watch.dropped" : "watch.offline"),
                Foreground = BrushOf(Red), FontFamily = Bahnschrift, FontSize = 15, FontWeight = FontWeights.Bold
            });
            // A dropped row shows its drop time. Otherwise the offline duration and start time
            // show when known. With neither, the red label stands alone.
            string? hint = null;
            if (dropped)
                hint = string.Format(text("watch.droppedAt"), row.DroppedAt!.Value.ToString("HH:mm"));
            else if (status!.OfflineSeconds != null)
                hint = string.Format(text("watch.offlineFor"), FormatDuration(status.OfflineSeconds.Value),
                    DateTime.Now.AddSeconds(-status.OfflineSeconds.Value).ToString("HH:mm"));
            if (hint != null)
                timeline.Children.Add(Caption(hint, Dim, 11, null, new Thickness(0, 2, 0, 0)));
        }
        Place(grid, timeline, 5);

        // Controls: the alert toggle and, for saved rows, remove.
        var controls = new StackPanel
        {
            Orientation = System.Windows.Controls.Orientation.Horizontal,
            HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0, 0, 10, 0)
        };
        // The alert pill is always present; the remove control appears only for saved rows.
        controls.Children.Add(AlertPill(row, text, toggleAlert));
        if (row.IsSaved)
            controls.Children.Add(RemoveButton(row, text, remove));
        Place(grid, controls, 6);

        // The fixed 76px height and 6px bottom margin keep every normal row the same size and
        // spaced.
        return new Border { Background = BrushOf("#120E0B"), BorderBrush = BrushOf("#3A2E20"), BorderThickness = new Thickness(1), Margin = new Thickness(0, 0, 0, 6), Height = 76, Child = grid };
    }

    /// <summary>A roster account whose stored key the server rejected — expired, or invalid outright.</summary>
    private static FrameworkElement BuildKeyProblemRow(WatchRowModel row, Func<string, string> text,
        Action<WatchRowModel> remove, Action<WatchRowModel> relogin)
    {
        // Only "expired" counts as expired; any other non-ok state, null included, renders with
        // the invalid texts.
        var expired = row.Status?.State == "expired";
        var grid = new Grid();
        // This uses its own four-column layout: bar, icon, a star text column, and auto-sized
        // controls at index 3.
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(4) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(72) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        // The ember rectangle defaults to column 0, marking the row as needing attention.
        grid.Children.Add(new Rectangle { Fill = BrushOf(Ember) });

        var icon = new Border
        {
            Width = 44, Height = 44, Background = BrushOf("#0D0A08"), BorderBrush = BrushOf("#5A3A28"), BorderThickness = new Thickness(1),
            HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center,
            Child = Glyph("\uE72E", 18, Ember)
        };
        Place(grid, icon, 1);

        var identity = new StackPanel { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(4, 0, 0, 0) };
        var title = new TextBlock { FontFamily = Bahnschrift, FontSize = 14, FontWeight = FontWeights.Bold, Foreground = BrushOf(TextColor) };
        // The title has two runs: the account line, then a separator and the status word in
        // smaller orange text.
        title.Inlines.Add(new System.Windows.Documents.Run(string.Format(text("watch.account"), row.Login)));
        title.Inlines.Add(new System.Windows.Documents.Run("   ·   " + text(expired ? "watch.expired" : "watch.invalid"))
        {
            Foreground = BrushOf("#E08A5C"), FontSize = 12
        });
        identity.Children.Add(title);
        identity.Children.Add(Caption(text(expired ? "watch.expiredHint" : "watch.invalidHint"), Dim, 12, null, new Thickness(0, 3, 0, 0)));
        Place(grid, identity, 2);

        var controls = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 10, 0) };
        // The style is bound by resource reference, so it is resolved dynamically from the
        // surrounding resources rather than set once here.
        var reloginButton = new Button { Content = text("watch.relogin"), Background = BrushOf("#15D2693C"), BorderBrush = BrushOf("#88D2693C"), Foreground = BrushOf("#E08A5C"), FontSize = 11 };
        reloginButton.SetResourceReference(FrameworkElement.StyleProperty, "RewardButtonStyle");
        // Relogin is the only action this row offers besides remove; it hands the row back to the
        // caller.
        reloginButton.Click += (_, _) => relogin(row);
        controls.Children.Add(reloginButton);
        if (row.IsSaved)
            controls.Children.Add(RemoveButton(row, text, remove));
        Place(grid, controls, 3);

        // Problem rows are 64px tall against 76px for normal rows, with the same border and
        // spacing.
        return new Border { Background = BrushOf("#120E0B"), BorderBrush = BrushOf("#3A2E20"), BorderThickness = new Thickness(1), Margin = new Thickness(0, 0, 0, 6), Height = 64, Child = grid };
    }

    /// <summary>Duration display: "<1min", then minutes, then hours and minutes, then days and hours.</summary>
    public static string FormatDuration(long seconds) => seconds switch
    {
        < 60 => "<1min",
        < 3600 => $"{seconds / 60}min",
        < 86400 => $"{seconds / 3600}h {seconds % 3600 / 60:00}min",
        _ => $"{seconds / 86400}d {seconds % 86400 / 3600}h",
    };

    /// <summary>Class · level identity line: the master level added while it is above zero.</summary>
    private static string FormatLevel(WatchCharacter character) =>
        character.MasterLevel > 0
            ? $"{character.Level} + {character.MasterLevel} ML"
            : $"Lv {character.Level}";

    /// <summary>Map thumbnail for the column: the map's calibrated thumbnail with a marker at the
    /// character's position (row inverted), ringed while online. With no thumbnail for the map,
    /// falls back to the muted location icon.</summary>
    private static FrameworkElement MapThumb(string clientDirectory, WatchCharacter character, bool online)
    {
        // The 56px frame clips the marker at its edges and dims the whole thumbnail to 45% while
        // offline.
        var frame = new Border { Width = 56, Height = 56, Background = BrushOf("#0A0806"), BorderBrush = BrushOf(Line), BorderThickness = new Thickness(1), ClipToBounds = true, Opacity = online ? 1 : 0.45 };
        // A null calibration means no thumbnail for this map, so the frame gets a muted glyph
        // instead.
        var calibration = NaviMapThumbnails.Get(clientDirectory, character.Map);
        if (calibration == null)
        {
            frame.Child = Glyph("\uE707", 18, "#5C5245");
            return frame;
        }
        // The canvas is square, using the image's pixel width for both sides. markerScale sizes
        // the markers against a 54-unit base: a 108px image gives scale 2, so an 8-unit dot
        // becomes 16px and the 17-unit ring becomes 34px.
        double size = calibration.Image.PixelWidth;
        var markerScale = size / 54.0;
        // Map coordinates are converted to image pixels. X is scaled and shifted by Left. Y is
        // flipped as 255 − Y so larger Y moves up. For example, Y 200 with scale 0.5 and Top 10
        // gives 55 × 0.5 − 10 = 17.5.
        double cursorX = character.X * calibration.Scale - calibration.Left;
        double cursorY = (255 - character.Y) * calibration.Scale - calibration.Top;
        var canvas = new Canvas { Width = size, Height = size };
        canvas.Children.Add(new System.Windows.Controls.Image { Source = calibration.Image, Width = size, Height = size, Stretch = Stretch.Fill });
        // The marker is drawn only when the point falls inside the image; otherwise the map shows
        // without one.
        if (cursorX >= 0 && cursorY >= 0 && cursorX <= size && cursorY <= size)
        {
            var ringColour = online ? LightGold : Faded;
            if (online) // ring around the live marker
                AddCircle(canvas, cursorX, cursorY, 17 * markerScale, null, ringColour, 1.6 * markerScale, 0.65);
            AddCircle(canvas, cursorX, cursorY, 8 * markerScale, ringColour, "#0A0806", 1.6 * markerScale, 1); // filled dot with a dark outline
        }
        // The Viewbox stretches the canvas, whatever its pixel size, to fill the frame, so the
        // markers shrink with the image.
        frame.Child = new Viewbox { Stretch = Stretch.Fill, Child = canvas };
        return frame;
    }

    /// <summary>
    /// The circle is centred on x,y by offsetting half the diameter. A null fill leaves a hollow
    /// ring.
    /// </summary>
    private static void AddCircle(Canvas canvas, double x, double y, double diameter, string? fill, string stroke, double thickness, double opacity)
    {
        var ellipse = new Ellipse { Width = diameter, Height = diameter, Stroke = BrushOf(stroke), StrokeThickness = thickness, Opacity = opacity };
        if (fill != null) ellipse.Fill = BrushOf(fill);
        Canvas.SetLeft(ellipse, x - diameter / 2);
        Canvas.SetTop(ellipse, y - diameter / 2);
        canvas.Children.Add(ellipse);
    }

    /// <summary>The row's alert toggle: bell glyph + ALERT label, hot when on.</summary>
    private static FrameworkElement AlertPill(WatchRowModel row, Func<string, string> text, Action<WatchRowModel> toggleAlert)
    {
        // One colour drives both the bell glyph and the label, gold when the alert is on and dim
        // when off.
        var colour = row.AlertOn ? LightGold : Dim;
        var content = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal };
        content.Children.Add(Glyph("\uEA8F", 11, colour, new Thickness(0, 0, 6, 0)));
        content.Children.Add(new TextBlock { Text = text("watch.alert"), Foreground = BrushOf(colour), FontFamily = Bahnschrift, FontSize = 10.5, FontWeight = FontWeights.Bold, VerticalAlignment = VerticalAlignment.Center });
        var pill = new Border
        {
            Background = BrushOf(row.AlertOn ? "#1AE0B458" : "#01000000"), // the near-zero alpha keeps the padding clickable when off
            BorderBrush = BrushOf(row.AlertOn ? "#88E0B458" : Line), BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(11), Padding = new Thickness(9, 3, 9, 3),
            VerticalAlignment = VerticalAlignment.Center, Cursor = System.Windows.Input.Cursors.Hand,
            ToolTip = text("watch.alertTip"), Child = content
        };
        // Marking the event handled stops the click bubbling to ancestor elements. The pill's look
        // is fixed when it is built, so a visible toggle needs the row rebuilt.
        pill.MouseLeftButtonUp += (_, ev) => { ev.Handled = true; toggleAlert(row); };
        return pill;
    }

    /// <summary>Remove control for saved rows: the first click arms it, the second removes.</summary>
    private static FrameworkElement RemoveButton(WatchRowModel row, Func<string, string> text, Action<WatchRowModel> remove)
    {
        // The near-transparent background makes the padded area hit-testable, not just the glyph.
        var button = new Border { Background = BrushOf("#01000000"), Padding = new Thickness(8, 4, 2, 4), Margin = new Thickness(4, 0, 0, 0), Cursor = System.Windows.Input.Cursors.Hand, VerticalAlignment = VerticalAlignment.Center, ToolTip = text("watch.remove") };
        button.Child = Glyph("\uE711", 11, "#6E6252");
        // Each button captures its own armed flag. Nothing disarms it later; it resets only when a
        // fresh button is built.
        var armed = false;
        button.MouseLeftButtonUp += (_, ev) =>
        {
            ev.Handled = true;
            // The first click only swaps the glyph for the red confirm text and returns without
            // removing.
            if (!armed) { armed = true; button.Child = new TextBlock { Text = text("watch.removeConfirm"), Foreground = BrushOf(Red), FontFamily = Bahnschrift, FontSize = 10.5, FontWeight = FontWeights.Bold, VerticalAlignment = VerticalAlignment.Center }; return; }
            remove(row);
        };
        return button;
    }

    /// <summary>
    /// Session badge: gold text on a faint gold fill, 8px from the name.
    /// </summary>
    private static Border Badge(string value) => new()
    {
        Background = BrushOf("#1AE0B458"), BorderBrush = BrushOf("#66E0B458"), BorderThickness = new Thickness(1),
        CornerRadius = new CornerRadius(2), Padding = new Thickness(6, 1, 6, 1), Margin = new Thickness(8, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center,
        Child = new TextBlock { Text = value, Foreground = BrushOf(Gold), FontFamily = Bahnschrift, FontSize = 9.5, FontWeight = FontWeights.Bold }
    };

    /// <summary>
    /// A null font leaves the inherited font family in place.
    /// </summary>
    private static TextBlock Caption(string value, string color, double size, FontFamily? font, Thickness margin)
    {
        var block = new TextBlock { Text = value, Foreground = BrushOf(color), FontSize = size, Margin = margin, TextTrimming = TextTrimming.CharacterEllipsis };
        if (font != null) block.FontFamily = font;
        return block;
    }

    /// <summary>
    /// The default margin is an all-zero Thickness; the glyph centres itself in its container.
    /// </summary>
    private static TextBlock Glyph(string glyph, double size, string color, Thickness margin = default) =>
        new()
        {
            Text = glyph, FontFamily = Glyphs, FontSize = size, Foreground = BrushOf(color), Margin = margin,
            HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center
        };

    /// <summary>
    /// The column is set before the element is added, so it lands in the right cell.
    /// </summary>
    private static void Place(Grid grid, UIElement element, int column)
    {
        Grid.SetColumn(element, column);
        grid.Children.Add(element);
    }

    /// <summary>
    /// Freezing makes each brush read-only, which lets WPF skip change tracking for it.
    /// </summary>
    private static SolidColorBrush BrushOf(string hex) { var b = new SolidColorBrush(ColorOf(hex)); b.Freeze(); return b; }
    /// <summary>
    /// A malformed hex string makes ColorConverter throw rather than return a fallback colour.
    /// </summary>
    private static Color ColorOf(string hex) => (Color)ColorConverter.ConvertFromString(hex);
}
