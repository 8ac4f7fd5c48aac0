/*
 * A plain data holder for one message-center row. NewsCenterView.CaculateListData fills it, and
 * NewsCenterItemCell binds to its text, colour and background properties by name.
 */
using Xamarin.Forms;

namespace ValtaZo
{
    public class NewsCenterSourceRow
    {
        public NewsCenterSourceRow()
        {
        }

        public string CellType { get; set; }

        public string Text { get; set; }

        public Color TextColor { get; set; }

        public string DetailText { get; set; }

        public Color DetailTextColor { get; set; }

        public Color CellBackgroundColor { get; set; }

        public ylHybridMessage NewsMessageRowData { get; set; }

        public IndexData IndexDataRowData { get; set; }
    }
}
