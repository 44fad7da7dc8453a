using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Documents;
using Common.Data.Common;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Converters;

namespace Common.Data.Helpers
{
  /// <summary>
  /// The journal text of all modules is one RTF document in which each module's item follows a
  /// header paragraph "[ModuleId]".
  /// </summary>
  public static class JournalHelper
  {
    private static readonly Regex s_header = new Regex(@"^\s*\[(\w+)\]\s*$");

    /// <summary>
    /// Appends the item, after its header, to the document; items without text are left out.
    /// </summary>
    public static void AddJournalItemToDocument(IJournalItem item, FlowDocument document)
    {
      if (item == null || document == null || !item.HasData)
        return;
      document.Blocks.Add(new Paragraph(new Run("[" + item.ModuleId + "]")) { FontWeight = FontWeights.Bold });
      RtfHelper.MoveBlocks(RtfHelper.ToDocument(item.RtfString), document);
    }

    /// <summary>
    /// Splits the journal RTF into the items of the modules; text before any header (an older
    /// journal) becomes the item of <see cref="ModuleId.None"/>.
    /// </summary>
    public static SortedDictionary<ModuleId, IJournalItem> JournalItemsFromRtf(string rtf)
    {
      var items = new SortedDictionary<ModuleId, IJournalItem>();
      var source = RtfHelper.ToDocument(rtf);
      var moduleId = ModuleId.None;
      var itemDocument = new FlowDocument();

      void _store()
      {
        if (itemDocument.Blocks.Count > 0)
        {
          items[moduleId] = new JournalData.JournalItem { ModuleId = moduleId, RtfString = RtfHelper.GetRtf(itemDocument) };
        }
        itemDocument = new FlowDocument();
      }

      foreach (var block in source.Blocks.ToList())
      {
        var match = block is Paragraph ? s_header.Match(new TextRange(block.ContentStart, block.ContentEnd).Text) : Match.Empty;
        if (match.Success && Enum.TryParse(match.Groups[1].Value, out ModuleId headerId))
        {
          _store();
          moduleId = headerId;
          continue;
        }
        source.Blocks.Remove(block);
        itemDocument.Blocks.Add(block);
      }
      _store();
      return items;
    }

    /// <summary>
    /// Appends the plain text of the item to the document, under the module's name unless it is
    /// the only item.
    /// </summary>
    public static void AddJournalItemAsPlainText(this IJournalItem item, FlowDocument document, bool single)
    {
      if (item == null || document == null || !item.HasData)
        return;
      if (!single)
        document.Blocks.Add(new Paragraph(new Run(EnumLocalizationConverter.Convert(item.ModuleId))) { FontWeight = FontWeights.Bold });
      document.Blocks.Add(new Paragraph(new Run(RtfHelper.RtfToPlain(item.RtfString).TrimEnd())));
    }
  }
}
