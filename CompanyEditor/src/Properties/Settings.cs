/*
 * The project's Properties namespace, which the models and the INI loader import; the editor keeps
 * no settings of its own here (its service endpoints are in App.config).
 */
namespace CompanyEditor.Properties
{
}
