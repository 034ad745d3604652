using System;
using System.Windows;
using AlviRo.Model;
using Xunit;

namespace AlviRo.Tests
{
    /// <summary>The display rules computed by the model classes' getters.</summary>
    public class ModelTests
    {
        /// <summary>Numbering gets a trailing dot, the icon path gets the app's suffix, a zero price reads " 免费".</summary>
        [Fact]
        public void ApplicationInfoShowsOrderIconAndPrice()
        {
            var app = new ApplicationInfo { AppId = "42" };
            Assert.Equal("", app.ItemOrder);
            app.ItemOrder = "3";
            Assert.Equal("3.", app.ItemOrder);

            Assert.Equal("/ApplicationIcon.png#42_app.png", app.AppIconPath);

            Assert.Equal(" 免费", app.AppPrice);
            app.AppPrice = "0.00";
            Assert.Equal(" 免费", app.AppPrice);
            app.AppPrice = "1.99";
            Assert.Equal("1.99", app.AppPrice);
            app.AppPrice = "abc";
            Assert.Throws<FormatException>(() => app.AppPrice);
        }

        /// <summary>The rating picks a ten-point image: doubled, with 0 shown as 1.</summary>
        [Fact]
        public void ApplicationInfoRatingPicksDoubledImage()
        {
            var app = new ApplicationInfo { AppRating = "0" };
            Assert.Equal("/Icons/2fen.png", app.AppRating);
            app.AppRating = "3";
            Assert.Equal("/Icons/6fen.png", app.AppRating);
            Assert.Throws<FormatException>(() => app.AppRating = "good");
        }

        /// <summary>Bytes are shown in megabytes (one decimal), as "M" from 1 MiB up and "K" below, and downloads times 15.</summary>
        [Fact]
        public void ApplicationInfoShowsSizeAndDownloads()
        {
            var app = new ApplicationInfo { AppSize = 1258291 };
            Assert.Equal(1.2, app.AppSize);

            app.AppSize = 1048576;
            Assert.Equal("1M", app.AppSizeDescription);
            app.AppSize = 1234567;
            Assert.Equal("1.18M", app.AppSizeDescription);
            app.AppSize = 1000;
            Assert.Equal("0.98K", app.AppSizeDescription);

            app.DownCount = 4;
            Assert.Equal(60, app.DownCount);
        }

        /// <summary>Edit and add times keep only the date; unset, they throw.</summary>
        [Fact]
        public void ApplicationInfoTimesKeepOnlyTheDate()
        {
            var app = new ApplicationInfo();
            Assert.Throws<NullReferenceException>(() => app.EditTime);
            Assert.Throws<NullReferenceException>(() => app.AddTime);
            app.EditTime = "2012-01-17 01:30:00";
            app.AddTime = "2012-01-09";
            Assert.Equal("2012-01-17", app.EditTime);
            Assert.Equal("2012-01-09", app.AddTime);
        }

        /// <summary>The summary is cut to 30 characters plus "..." (the full text stays in SubjectInfoDesc),
        /// the icon path gets the subject's suffix, the post time keeps only the date.</summary>
        [Fact]
        public void SubjectTruncatesInfoAndShowsIconAndDate()
        {
            var subject = new Subject { SubjectId = "12" };
            Assert.Throws<NullReferenceException>(() => subject.SubjectInfo);
            var thirty = new string('a', 30);
            subject.SubjectInfo = thirty;
            Assert.Equal(thirty, subject.SubjectInfo);
            subject.SubjectInfo = thirty + "b";
            Assert.Equal(thirty + "...", subject.SubjectInfo);
            Assert.Equal(thirty + "b", subject.SubjectInfoDesc);

            Assert.Equal("/Icons/defaultAppIcon.jpg#12_subject.png", subject.SubjectIconPath);

            subject.PostTime = "2012-05-01 10:20";
            Assert.Equal("2012-05-01", subject.PostTime);
        }

        /// <summary>A comment's post time keeps only the date; unset, it throws.</summary>
        [Fact]
        public void CommentPostTimeKeepsOnlyTheDate()
        {
            var comment = new Comment();
            Assert.Throws<NullReferenceException>(() => comment.PostTime);
            comment.PostTime = "2012-02-01 18:00:00";
            Assert.Equal("2012-02-01", comment.PostTime);
        }

        /// <summary>The description is Collapsed until a non-empty one is set; clearing it afterwards keeps it Visible.</summary>
        [Fact]
        public void AppVersionDescriptionVisibilityFollowsFirstNonEmptyText()
        {
            var version = new AppVersion();
            Assert.Equal(Visibility.Collapsed, version.VersionDescriptionVisibility);
            version.VersionDescription = "";
            Assert.Equal(Visibility.Collapsed, version.VersionDescriptionVisibility);
            version.VersionDescription = "Fixes";
            Assert.Equal(Visibility.Visible, version.VersionDescriptionVisibility);
            version.VersionDescription = null;
            Assert.Equal(Visibility.Visible, version.VersionDescriptionVisibility);
        }

        /// <summary>The icon is built from the English abbreviation; a value set on Icon is not used.</summary>
        [Fact]
        public void CategoryIconComesFromEnglishAbbreviation()
        {
            var category = new CategoryInfo { CategoryEnAbbr = "game", Icon = "/custom.png" };
            Assert.Equal("/Icons/AppType/game.jpg", category.Icon);
        }
    }
}
