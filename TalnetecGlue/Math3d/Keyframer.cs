/*
 * Bundles one Channel per ChannelType so that position, look-at, scale, rotation and roll can be
 * keyed together. Each Add method writes the same time into every component channel of its vector
 * or quaternion, which keeps those channels aligned. The indexer hands the channels out for
 * interpolation, and CatmullRomSpline is the curve Channel uses for its default interpolation
 * type.
 */
using System;
using System.Collections.Generic;

namespace Talnetec.Glue.Math3d
{
	
	[Serializable]
	public class Keyframer
	{
		public enum ChannelType : int {
			Pos_x,
			Pos_y,
			Pos_z,
			Rotation_x,
			Rotation_y,
			Rotation_z,
			Rotation_w,
			Look_x,
			Look_y,
			Look_z, 
			Scale_x,
			Scale_y,
			Scale_z,
			Roll
		}
		
		public string Method;
		
		Dictionary<ChannelType, Channel> anim;
		
		public Channel this[ChannelType channelType] {
			get {
				return this.anim[channelType];
			}
		}
		
		public Keyframer ()
		{
			// Every enum value gets a channel, so the indexer finds any defined ChannelType. The
			// rotation components switch to linear interpolation, while the rest keep the Channel
			// default.
			anim = new Dictionary<ChannelType, Channel>();
			
			foreach (ChannelType ct in Enum.GetValues(typeof(ChannelType)))
			{
				anim[ct] = new Channel();
			}
			anim[ChannelType.Rotation_x].Type= Channel.InterpolationType.Linear;
			anim[ChannelType.Rotation_y].Type= Channel.InterpolationType.Linear;
			anim[ChannelType.Rotation_z].Type= Channel.InterpolationType.Linear;
			anim[ChannelType.Rotation_w].Type= Channel.InterpolationType.Linear;
		}
		
		public void AddRoll(double time, double v ){			
			anim[ChannelType.Roll].SetKeyframe(new Channel.Keyframe(time, v));
		}
		
		public void AddScale(double time, Vertex v){
			anim[ChannelType.Scale_x].SetKeyframe(new Channel.Keyframe(time, v.X ));
			anim[ChannelType.Scale_y].SetKeyframe(new Channel.Keyframe(time, v.Y ));
			anim[ChannelType.Scale_z].SetKeyframe(new Channel.Keyframe(time, v.Z ));	
		}
		
		public void AddRotation(double time, Quaternion q){
			anim[ChannelType.Rotation_w].SetKeyframe(new Channel.Keyframe(time, q.W ));
			anim[ChannelType.Rotation_x].SetKeyframe(new Channel.Keyframe(time, q.X ));
			anim[ChannelType.Rotation_y].SetKeyframe(new Channel.Keyframe(time, q.Y ));
			anim[ChannelType.Rotation_z].SetKeyframe(new Channel.Keyframe(time, q.Z ));
		}
		
		public void AddPosition(double time, Vertex v){
			
			anim[ChannelType.Pos_x].SetKeyframe(new Channel.Keyframe(time, v.X ));
			anim[ChannelType.Pos_y].SetKeyframe(new Channel.Keyframe(time, v.Y ));
			anim[ChannelType.Pos_z].SetKeyframe(new Channel.Keyframe(time, v.Z ));
		}
		
		public void AddLookat(double time, Vertex v){
			anim[ChannelType.Look_x].SetKeyframe(new Channel.Keyframe(time, v.X ));
			
			anim[ChannelType.Look_y].SetKeyframe(new Channel.Keyframe(time, v.Y ));
			anim[ChannelType.Look_z].SetKeyframe(new Channel.Keyframe(time, v.Z ));
		}
		
		public static double CatmullRomSpline( double p1,  double p2,  double p3,  double p4, double t)
        {
            // The curve passes through p2 at t 0 and through p3 at t 1, while p1 and p4 shape the
            // tangents. For 0, 0, 10, 10 at t 0.5 it returns 5.
            return 0.5 * (
                            ( 2 * p2 )
                        +   ( -p1 + p3 ) * t
                        +   ( 2 * p1 - 5 * p2 + 4 * p3 - p4 ) * t * t
                        +   ( -p1 + 3 * p2 - 3 * p3 + p4 ) * t * t * t 
                        );
        }
				
		public void Draw(){
			
		
		}
	}
	
}
