/*
 * Runs the expression Parser over arithmetic cases and a parse error, and checks that Channel
 * interpolates keyframes the same way in absolute and normalized time. Parsers built from decimal
 * text are created inside DecimalComma.Run.
 */
using System;
using Talnetec.Glue;
using Xunit;

namespace Talnetec.Tests
{
	public class ParserTests
	{
		/// <summary>
		/// 8/4/2 gives 1 only if division groups to the left, (8/4)/2; 7%4-1 is 3-1; and 2*-3 needs
		/// a unary minus right after an operator.
		/// </summary>
		[Theory]
		[InlineData("1+2*3", 7)]
		[InlineData("(1+2)*3", 9)]
		[InlineData("8/4/2", 1)]
		[InlineData("7%4-1", 2)]
		[InlineData("2*-3", -6)]
		[InlineData("s(0)+c(0)*2", 2)]
		[InlineData("t+x*10+y*100+z*1000", 4321)]
		[InlineData("0.5*3", 1.5)]
		public void ParserCalculatesItsExpression(string expression, double expected)
		{
			Parser parser = null;
			DecimalComma.Run(() => parser = new Parser(expression));
			// Variables 0 to 3 are set to 1 to 4, so the 4321 case expects t, x, y and z to read
			// them in that order.
			for (int i = 0; i < 4; i++)
				parser.SetVar(i, i + 1);
			Assert.Equal(expected, parser.Calculate(), 9);
		}

		[Fact]
		public void AParseErrorThrows()
		{
			// Unbalanced parentheses fail in the constructor, before Calculate is ever called.
			System.Exception e = Assert.ThrowsAny<System.Exception>(() => new Parser("(1+2"));
			Assert.Contains("parse error : ) expected", e.Message);
		}

		[Fact]
		public void ChannelZeroReadsTheValueMusicGivesIt()
		{
			Demo.Start();
			Parser parser = new Parser("i(0)");
			parser.SetSample(Parser.EventChannels);
			Assert.Equal(2, parser.Calculate(), 9);
		}

		[Theory]
		[InlineData(Channel.InterpolationType.Linear, 1, 3)]
		[InlineData(Channel.InterpolationType.Sawtooth, 1, 1)]
		[InlineData(Channel.InterpolationType.Block, 3, 4)]
		[InlineData(Channel.InterpolationType.CatmullRomSpline, 1, 3.25)]
		[InlineData(Channel.InterpolationType.Linear, -1, 2)]
		[InlineData(Channel.InterpolationType.Linear, 10, 0)]
		public void ChannelInterpolatesBetweenItsKeys(Channel.InterpolationType type, double time, double expected)
		{
			Channel channel = new Channel();
			channel.Type = type;
			channel.SetKeyframe(new Channel.Keyframe(0, 2));
			channel.SetKeyframe(new Channel.Keyframe(4, 0));
			// The keys are added out of time order. Linear at time 1 gives 3 only if the key at 2
			// sits between those at 0 and 4, and times -1 and 10 clamp to the first and last
			// values.
			channel.SetKeyframe(new Channel.Keyframe(2, 4));
			Assert.Equal(expected, channel.GetInterpolatedKeyframe(time), 9);
			// The last key is at 4, so dividing the time by 4 must give the same value through the
			// normalized call.
			Assert.Equal(channel.GetInterpolatedKeyframe(time), channel.GetInterpolatedKeyframeNormalized(time / 4), 9);
		}
	}
}
