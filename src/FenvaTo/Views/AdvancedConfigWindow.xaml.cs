/*
 * Edits the repeat count and the three phases of additional commands for a joystick binding in a
 * modal dialog. ShowDialog copies the first sendUp InputBinding of the binding's first toggle
 * sequence into bindable collections through ObservableAdditionalCommand.FromAdditionalCommands.
 * The add and remove buttons work on the collection held in the selected tab's Tag. Confirm_Click
 * converts the collections back with ToAdditionalCommands and writes them into that same
 * InputBinding, while Cancel closes without writing, so edits reach the binding only on confirm.
 */
using FenvaTo.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace FenvaTo.Views
{
    /// <summary>
    /// Interaction logic for AdvancedConfigWindow.xaml
    /// </summary>
    public partial class AdvancedConfigWindow : Window
    {
        /// <summary>
        /// The binding being edited; ShowDialog sets it and Confirm_Click writes into it.
        /// </summary>
        public JoystickBinding Binding
        {
            get { return (JoystickBinding)GetValue(BindingProperty); }
            set { SetValue(BindingProperty, value); }
        }
        public static readonly DependencyProperty BindingProperty =
            DependencyProperty.Register("Binding", typeof(JoystickBinding), typeof(AdvancedConfigWindow));

        public int RepeatCount
        {
            get { return (int)GetValue(RepeatCountProperty); }
            set { SetValue(RepeatCountProperty, value); }
        }
        public static readonly DependencyProperty RepeatCountProperty =
            DependencyProperty.Register("RepeatCount", typeof(int), typeof(AdvancedConfigWindow));

        public ObservableCollection<ObservableAdditionalCommand> MacroStart
        {
            get { return (ObservableCollection<ObservableAdditionalCommand>)GetValue(MacroStartProperty); }
            set { SetValue(MacroStartProperty, value); }
        }
        public static readonly DependencyProperty MacroStartProperty =
            DependencyProperty.Register("MacroStart", typeof(ObservableCollection<ObservableAdditionalCommand>), typeof(AdvancedConfigWindow),
                new PropertyMetadata(new ObservableCollection<ObservableAdditionalCommand>()));

        public ObservableCollection<ObservableAdditionalCommand> Repeat
        {
            get { return (ObservableCollection<ObservableAdditionalCommand>)GetValue(RepeatProperty); }
            set { SetValue(RepeatProperty, value); }
        }
        public static readonly DependencyProperty RepeatProperty =
            DependencyProperty.Register("Repeat", typeof(ObservableCollection<ObservableAdditionalCommand>), typeof(AdvancedConfigWindow),
                new PropertyMetadata(new ObservableCollection<ObservableAdditionalCommand>()));

        public ObservableCollection<ObservableAdditionalCommand> MacroEnd
        {
            get { return (ObservableCollection<ObservableAdditionalCommand>)GetValue(MacroEndProperty); }
            set { SetValue(MacroEndProperty, value); }
        }
        public static readonly DependencyProperty MacroEndProperty =
            DependencyProperty.Register("MacroEnd", typeof(ObservableCollection<ObservableAdditionalCommand>), typeof(AdvancedConfigWindow),
                new PropertyMetadata(new ObservableCollection<ObservableAdditionalCommand>()));

        public ObservableAdditionalCommand SelectedCommand
        {
            get { return (ObservableAdditionalCommand)GetValue(SelectedCommandProperty); }
            set { SetValue(SelectedCommandProperty, value); }
        }
        public static readonly DependencyProperty SelectedCommandProperty =
            DependencyProperty.Register("SelectedCommand", typeof(ObservableAdditionalCommand), typeof(AdvancedConfigWindow));

        public ObservableCollection<CommandAction> Commands
        {
            get => (ObservableCollection<CommandAction>)GetValue(CommandsProperty);
            set { SetValue(CommandsProperty, value); }
        }
        /// <summary>
        /// Label and handler pairs offered for each command row; the first entry has a null handler
        /// and is the placeholder that AddCommand_Click gives to new rows.
        /// </summary>
        public static readonly DependencyProperty CommandsProperty =
            DependencyProperty.Register("Commands", typeof(ObservableCollection<CommandAction>), typeof(AdvancedConfigWindow),
                new PropertyMetadata(new ObservableCollection<CommandAction>() {
                    new CommandAction("Select action..", null),
                    new CommandAction("▶ Macro: Start", AdditionalCommand.ActivateBindingMacro),
                    new CommandAction("■ Macro: Stop", AdditionalCommand.StopBindingMacro),
                    new CommandAction("■ Macro: Stop all", AdditionalCommand.StopAllMacros),
                    new CommandAction("✪ Profile: Switch", AdditionalCommand.SwitchProfile)
                }));

        /// <summary>
        /// Assigns fresh collections before InitializeComponent so each window edits its own lists
        /// instead of the single default instances registered in the property metadata.
        /// </summary>
        public AdvancedConfigWindow()
        {
            MacroStart = new ObservableCollection<ObservableAdditionalCommand>();
            Repeat = new ObservableCollection<ObservableAdditionalCommand>();
            MacroEnd = new ObservableCollection<ObservableAdditionalCommand>();
            InitializeComponent();
        }

        /// <summary>
        /// Writes back only when the owner is a MainWindow; otherwise the click changes nothing and
        /// the window stays open. The binding must have a first toggle sequence with a first sendUp
        /// entry whose commands object is non-null.
        /// </summary>
        private void Confirm_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            if (Owner is MainWindow main)
            {
                DialogResult = true;
                // Replaces each phase list as a whole, so commands removed in the dialog also
                // disappear from the binding.
                Binding.toggleSequences[0].sendUp[0].Item2.repeatCount = RepeatCount;
                Binding.toggleSequences[0].sendUp[0].Item2.commands.macroStart = ObservableAdditionalCommand.ToAdditionalCommands(main, MacroStart);
                Binding.toggleSequences[0].sendUp[0].Item2.commands.repeat = ObservableAdditionalCommand.ToAdditionalCommands(main, Repeat);
                Binding.toggleSequences[0].sendUp[0].Item2.commands.macroEnd = ObservableAdditionalCommand.ToAdditionalCommands(main, MacroEnd);
                Close();
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// This shows the window only when the owner is a MainWindow and the binding has a
        /// recorded sequence; otherwise it returns without opening. A null list in the binding
        /// leaves the matching collection at its current value instead of clearing it.
        /// </summary>
        public void ShowDialog(Window owner, JoystickBinding binding)
        {
            if (owner is MainWindow main && binding.toggleSequences.Length > 0)
            {
                this.Owner = main;
                Binding = binding;
                // Reads only the first sendUp binding of the first toggle sequence, the same one
                // Confirm_Click writes.
                if (binding.toggleSequences[0].sendUp[0].Item2.commands.macroStart != null)
                    MacroStart = ObservableAdditionalCommand.FromAdditionalCommands(main, Commands, binding.toggleSequences[0].sendUp[0].Item2.commands.macroStart);
                if (binding.toggleSequences[0].sendUp[0].Item2.commands.repeat != null)
                    Repeat = ObservableAdditionalCommand.FromAdditionalCommands(main, Commands, binding.toggleSequences[0].sendUp[0].Item2.commands.repeat);
                if (binding.toggleSequences[0].sendUp[0].Item2.commands.macroEnd != null)
                    MacroEnd = ObservableAdditionalCommand.FromAdditionalCommands(main, Commands, binding.toggleSequences[0].sendUp[0].Item2.commands.macroEnd);
                RepeatCount = binding.toggleSequences[0].sendUp[0].Item2.repeatCount;
                // Blocks until the dialog closes through Confirm_Click or Cancel_Click.
                base.ShowDialog();
            }
        }

        /// <summary>
        /// Appends a placeholder row built from Commands[0], -1 and Guid.Empty to the collection
        /// stored in the selected tab's Tag; if no tab is selected or the Tag holds another type,
        /// nothing is added. Guid.Empty is the value SetDefaultBinding treats as an unset target.
        /// </summary>
        private void AddCommand_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            ((CommandTabs.SelectedItem as TabItem)?.Tag as ObservableCollection<ObservableAdditionalCommand>)?.Add(new ObservableAdditionalCommand(Commands[0], -1, Guid.Empty));
        }

        /// <summary>
        /// Removes the selected command from the current tab's collection and clears the selection;
        /// Remove has no effect if the command is not in that collection.
        /// </summary>
        private void RemoveCommand_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            ObservableCollection<ObservableAdditionalCommand> targetCollection = (CommandTabs.SelectedItem as TabItem)?.Tag as ObservableCollection<ObservableAdditionalCommand>;
            if (SelectedCommand != null && targetCollection != null)
            {
                targetCollection.Remove(SelectedCommand);
                SelectedCommand = null;
            }
        }

        /// <summary>
        /// The last tab seen by CommandTabs_SelectionChanged, used to tell a tab change apart from
        /// other selection changes.
        /// </summary>
        private TabItem selectedTab;
        /// <summary>
        /// SelectionChanged bubbles, so a selection made in a list inside a tab can raise it as
        /// well. Comparing with selectedTab clears SelectedCommand only when the tab itself
        /// changed, so RemoveCommand_Click never acts on a row from a different tab.
        /// </summary>
        private void CommandTabs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            e.Handled = true;
            if (selectedTab != CommandTabs.SelectedItem)
            {
                SelectedCommand = null;
            }
            selectedTab = CommandTabs.SelectedItem as TabItem;
        }
    }
}
