/*
 * Settings view that two-way binds its text boxes and check box to ConfigurationViewModel's menu,
 * organization, terminal and Universal Communicator settings while the view is active. It also
 * shows a waiting panel driven by the view model and routes the Close and Save buttons to its
 * commands. All bindings are created inside WhenActivated and disposed with the activation, so
 * they exist only while the control is shown. The theme is applied once, at construction.
 */
using Autofac;
using Plugin.App.Wpf.Res;
using Plugin.App.Wpf.ViewModels;
using Plugin.Sdk.Wpf.Services;
using ReactiveUI;
using Splat;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Plugin.App.Wpf.Views
{
    /// <summary>
    /// Логика взаимодействия для ConfigurationView.xaml
    /// </summary>
    public partial class ConfigurationView : UserControl, IViewFor<ConfigurationViewModel>
    {
        public ConfigurationView()
        {
            InitializeComponent();

            // Bindings are built on activation rather than in the constructor, so each activation
            // creates a fresh set and the disposable tears it down on deactivation.
            this.WhenActivated(disposable =>
            {
                // Mirroring ViewModel into DataContext lets plain XAML bindings see the same view
                // model as the ReactiveUI bindings below.
                this.WhenAnyValue(v => v.ViewModel)
                    .BindTo(this, v => v.DataContext)
                    .DisposeWith(disposable);

                // Two-way: edits in the text box flow back into the view model, and view-model
                // changes update the text box.
                this.Bind(ViewModel,
                        vm => vm.MenuUrl,
                        v => v.MenuUrlTextBox.Text)
                    .DisposeWith(disposable);

                this.Bind(ViewModel,
                        vm => vm.MenuToken,
                        v => v.MenuTokenTextBox.Text)
                    .DisposeWith(disposable);

                this.Bind(ViewModel,
                        vm => vm.OrganizationToken,
                        v => v.OrganizationTokenTextBox.Text)
                    .DisposeWith(disposable);

                this.Bind(ViewModel,
                        vm => vm.OrganizationUrl,
                        v => v.OrganizationUrlTextBox.Text)
                    .DisposeWith(disposable);

                this.Bind(ViewModel,
                        vm => vm.TerminalId,
                        v => v.TerminalIdTextBox.Text)
                    .DisposeWith(disposable);

                this.Bind(ViewModel,
                        vm => vm.NotFiscalSource,
                        v => v.NotFiscalSourceTextBox.Text)
                    .DisposeWith(disposable);

                this.Bind(ViewModel,
                        vm => vm.UniversalCommunicatorAddress,
                        v => v.UCAddressTextBox.Text)
                    .DisposeWith(disposable);

                this.Bind(ViewModel,
                        vm => vm.UniversalCommunicatorToken,
                        v => v.UCTokenTextBox.Text)
                    .DisposeWith(disposable);

                this.Bind(ViewModel,
                        vm => vm.FeatureFlag,
                        v => v.IsPartialCheckBox.IsChecked)
                   .DisposeWith(disposable);

                // One-way, so the view never writes back; ReactiveUI converts the view-model value
                // into a Visibility for the panel.
                this.OneWayBind(ViewModel,
                        vm => vm.IsWaiting,
                        v => v.LoadPanel.Visibility)
                    .DisposeWith(disposable);

                this.OneWayBind(ViewModel,
                        vm => vm.WaitingMessage,
                        v => v.LoadPanel.Text)
                    .DisposeWith(disposable);

                // BindCommand ties the button's click and enabled state to the command's execution
                // and CanExecute.
                this.BindCommand(ViewModel,
                        vm => vm.CancelCommand,
                        v => v.CloseButton)
                     .DisposeWith(disposable);

                this.BindCommand(ViewModel,
                        vm => vm.SaveCommand,
                        v => v.SaveButton)
                     .DisposeWith(disposable);
            });

            // The null-conditional calls make theming optional: without a Splat locator or a
            // registered ResourceService, the control keeps its default resources.
            Locator.Current?.GetService<ResourceService>()?.SetTheme(Resources);
        }

        /// <summary>
        /// The non-generic IViewFor member is implemented explicitly; the cast throws
        /// InvalidCastException for any non-null value that is not a ConfigurationViewModel.
        /// </summary>
        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (ConfigurationViewModel)value;
        }

        public ConfigurationViewModel ViewModel { get; set; }
    }
}
