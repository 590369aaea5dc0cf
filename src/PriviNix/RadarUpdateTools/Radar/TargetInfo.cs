using System;

namespace PriviNix.RadarUpdateTools.Radar
{
   /// <summary>
   /// One radar target's measurements, distances in cm and speeds in cm/s as the field notes state.
   /// </summary>
   public  class TargetInfo
    {
       public int Index;

       /// <summary>
       /// 1. 物体宽度
       /// </summary>
       public float legth;

       /// <summary>
       /// 物体距离雷达的距离X（单位：cm）
       /// </summary>
       public float X;

       /// <summary>
       /// 横向感兴趣的距离Y（单位：cm）
       /// </summary>
       public float Y;

       /// <summary>
       /// 3. 物体速度Vx，正数是与雷达靠近，负数与雷达远离（单位: cm/s）
       /// </summary>
       public float Vx;

       /// <summary>
       /// 横向感兴趣速度Vy，单位：cm/s
       /// </summary>
       public float Vy;

       /// <summary>
       /// 4. 相对距离，相对于本机雷达的距离
       /// </summary>
       public float distance;

       /// <summary>
       /// 2. 物体偏转角度
       /// </summary>
       public float azimuth;

       /// <summary>
       /// 5. 相对速度vrel
       /// </summary>
       public float vrel;

       /// <summary>
       /// 感兴趣于扰水平
       /// </summary>
       public float SNR;

       /// <summary>
       /// 感兴趣信噪比
       /// </summary>
       public float EN;

       /// <summary>
       /// Joins the fields with ':' in a fixed order; vrel is left out, so readers of this string
       /// must not expect it.
       /// </summary>
       public string TargetInfoToString()
       {
           return Index.ToString() + ":"
               + legth.ToString() + ":"
               + X.ToString() + ":"
               + Y.ToString() + ":"
               + Vx.ToString() + ":"
               + Vy.ToString() + ":"
               + distance.ToString() + ":"
               + azimuth.ToString() + ":"
               + SNR.ToString() + ":"
               + EN.ToString(); 
       }

    }
}
