/*
 * Builds every XAML-backed page and user control in the app's assembly on the UI loop and checks
 * that each internal instance field is set once its constructor returns.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using AlviRo.MainApp;
using Xunit;

namespace AlviRo.Tests
{
    public class XamlLoadTests
    {
        /// <summary>Every page and user control with a XAML file builds its tree and finds its named elements.</summary>
        [Fact]
        public void EveryPageAndUserControlLoadsItsXaml()
        {
            _ = PhoneRun.App;
            var types = typeof(App).Assembly.GetTypes()
                .Where(t => typeof(UserControl).IsAssignableFrom(t) && t.GetMethod("InitializeComponent") != null)
                .ToList();
            // All .xaml resources but one must match a found type, so a type without
            // InitializeComponent fails here.
            Assert.Equal(typeof(App).Assembly.GetManifestResourceNames().Count(n => n.EndsWith(".xaml")) - 1, types.Count);
            foreach (var type in types)
            {
                PhoneRun.Do(() =>
                {
                    var element = (UserControl)Activator.CreateInstance(type);
                    // A null field reports the type and field name.
                    foreach (var field in type.GetFields(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                                 .Where(f => f.IsAssembly))
                        Assert.True(field.GetValue(element) != null, type.Name + "." + field.Name);
                });
            }
        }
    }
}
