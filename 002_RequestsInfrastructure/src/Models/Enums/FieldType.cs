/*
 * Input kinds for a field: text, date, number, time, single or multiple choice, numbered 0 to 5.
 */
namespace Requests.Infrastructure.Models.Enums
{
    public enum FieldType
    {
        Text = 0,
        Date = 1,
        Number = 2,
        Time = 3,
        SingleSelect = 4,
        MultiSelect = 5
    }
}
