using System;
using System.Windows;
using System.Windows.Media;

namespace Common.Symbol.Parts
{
	/// <summary>
	/// 符号部品IF
	/// </summary>
	public interface ISymbolPart : System.ComponentModel.INotifyPropertyChanged, ICloneable
	{
		/// <summary>
		/// 部品タイプ
		/// </summary>
		SymbolPartType Type { get; }

		/// <summary>
		/// 色
		/// </summary>
		Color Color { get; set; }

		/// <summary>
		/// サイズ
		/// </summary>
		Size? Size { get; }

		/// <summary>
		/// UI要素作成
		/// </summary>
		/// <param name="overrideColor">上書き色</param>
		/// <returns>UI要素</returns>
		UIElement CreatePart(Color? overrideColor);
	}

	/// <summary>
	/// 符号部品タイプ
	/// </summary>
	public enum SymbolPartType
	{
		/// <summary>
		/// 未定義
		/// </summary>
		Undefined,

		/// <summary>
		/// 線分
		/// </summary>
		Line,

		/// <summary>
		/// 楕円
		/// </summary>
		Ellipse,

		/// <summary>
		/// 方形
		/// </summary>
		Rectangle,

		/// <summary>
		/// 文字
		/// </summary>
		Text,

		/// <summary>
		/// パス
		/// </summary>
		Path,

		/// <summary>
		/// ポリゴン
		/// </summary>
		Polygon,
	}
}
