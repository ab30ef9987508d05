using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace FenvaTo.Models
{
    /// <summary>
    /// One row of the advanced settings' command lists: the action, and its target as the session
    /// id that the window shows, beside the saved Guid that the row came with.
    /// </summary>
    public class ObservableAdditionalCommand : DependencyObject
    {
        public static readonly DependencyProperty CommandActionProperty = DependencyProperty.Register("CommandAction", typeof(CommandAction), typeof(ObservableAdditionalCommand));

        public static readonly DependencyProperty TargetSessionIdProperty = DependencyProperty.Register("TargetSessionId", typeof(int), typeof(ObservableAdditionalCommand));

        public static readonly DependencyProperty TargetIdProperty = DependencyProperty.Register("TargetId", typeof(Guid), typeof(ObservableAdditionalCommand));

        public CommandAction CommandAction
        {
            get { return (CommandAction)GetValue(CommandActionProperty); }
            set { SetValue(CommandActionProperty, value); }
        }

        public int TargetSessionId
        {
            get { return (int)GetValue(TargetSessionIdProperty); }
            set { SetValue(TargetSessionIdProperty, value); }
        }

        public Guid TargetId
        {
            get { return (Guid)GetValue(TargetIdProperty); }
            set { SetValue(TargetIdProperty, value); }
        }

        public ObservableAdditionalCommand(CommandAction action, int targetSessionId, Guid targetId)
        {
            CommandAction = action;
            TargetSessionId = targetSessionId;
            TargetId = targetId;
        }

        /// <summary>
        /// An action missing from the list shows as its first entry; a target that no profile or
        /// binding has gets the session id -1.
        /// </summary>
        public static ObservableCollection<ObservableAdditionalCommand> FromAdditionalCommands(MainWindow main, ObservableCollection<CommandAction> actions, List<AdditionalCommand> commands)
        {
            var output = new ObservableCollection<ObservableAdditionalCommand>();
            foreach (AdditionalCommand command in commands)
            {
                CommandAction action = actions.FirstOrDefault(a => a.Action == command.action) ?? actions[0];
                int? sessionId = command.action == AdditionalCommand.SwitchProfile
                    ? main.GetProfileWithId(command.targetId)?.SessionId
                    : main.GetBindingWithId(command.targetId)?.SessionId;
                output.Add(new ObservableAdditionalCommand(action, sessionId ?? -1, command.targetId));
            }
            return output;
        }

        /// <summary>
        /// The target is the profile or binding with the row's session id, else the row's own Guid.
        /// </summary>
        public static List<AdditionalCommand> ToAdditionalCommands(MainWindow main, ObservableCollection<ObservableAdditionalCommand> rows)
        {
            var output = new List<AdditionalCommand>(rows.Count);
            foreach (ObservableAdditionalCommand row in rows)
            {
                Action<AdditionalCommand> action = row.CommandAction.Action;
                Guid? target = action == AdditionalCommand.SwitchProfile
                    ? main.GetProfileWithSessionId(row.TargetSessionId)?.id
                    : main.GetBindingWithSessionId(row.TargetSessionId)?.id;
                output.Add(new AdditionalCommand(target ?? row.TargetId, action));
            }
            return output;
        }
    }
}
