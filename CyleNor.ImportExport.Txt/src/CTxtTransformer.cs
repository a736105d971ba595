/*
 * Reuses the CSV application transformers for the "txt" format by choosing one from the
 * application id and giving it a tab delimiter, a ".txt" extension and ASCII encoding.
 */
using System.Text;

using CyleNor.ImportExport.Common;
using CyleNor.ImportExport.Csv;

namespace CyleNor.ImportExport.Txt
{
	public class CTxtTransformer : CDataTransformer
	{
		public override string Format
		{
			get
			{
				return "txt";
			}
		}

		protected override CApplicationTransformer CreateApplicationTransformer(string p_ApplicationId)
		{
			CApplicationTransformer l_Transformer;
			char l_Delimeter = '\t';
			string l_FileExtension = ".txt";
			System.Text.Encoding l_Encoding = Encoding.ASCII;

			// The == comparison is ordinal and case-sensitive, so "disto" matches no branch.
			if (p_ApplicationId == "DISTO")
			{
				l_Transformer = new CCsvDistoTransformer(l_Delimeter, l_FileExtension, l_Encoding);
			}
			else if (p_ApplicationId == "ROOMSCAN")
			{
				l_Transformer = new CCsvRoomScanTransformer(l_Delimeter, l_FileExtension, l_Encoding);
			}
			else if (p_ApplicationId == "PROJECTOR")
			{
				l_Transformer = new CCsvProjectorTransfomer(l_Delimeter, l_FileExtension, l_Encoding);
			}
			else
			{
				// Unknown ids give null rather than throwing.
				l_Transformer = null;
			}
			return l_Transformer;
		}
	}
}
