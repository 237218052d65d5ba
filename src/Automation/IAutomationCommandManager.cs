/*
 * Contract for running automation commands, optionally with extra arguments for the commands that
 * need them.
 */
using PelvaZo.Core.Enums;

namespace PelvaZo.Automation;

public interface IAutomationCommandManager
{
    void ExecuteAutomationCommand(AutomationCommand automationCommand);
    void ExecuteAutomationCommand(AutomationCommand command, params object[] args);
}
