using System;

using System.Collections.Generic;

using System.Drawing;
using Ralnedex.IGVInterface;

namespace Ralnedex.AutoBookmarkLib
{
    class ChromoZoneNET
    {

//chroma (main function)
//Arguments:
// position = base pair position of genotype
// A: A-allele from genotype
// B: B-allele from genotype
// theta: theta value for corresponding SNP
// R: R value
// GCScore: GC score
// cA: B allele frequency
// cR: folded B allele frequency (only checked for missing values)
//Returns:
// 3 column matrix where the first row is a status row
// (0.8, status, NaN) with status
//  0 = successful analysis
//  1 = no SNPs
//  2 = too few SNPs
// and each further row is a region with the columns
// start,stop,type
// type:
//  0 = mosaic
//  1 = split
public static float[,] chroma(int[] position, byte[] A,byte[] B,float[] theta,float[] R,float[] GCScore,float[] cA, float[] cR){

  int i;

          float[,] a;
    // Magic constants. 
  const int minSNPtot=100; //# of SNPs needed for moving window
  
  // Do nothing if there are no SNPs
  int NSNPs=position.Length;
  if(NSNPs==0)
  {
      a = new float[1, 3];
      a[0, 0] = 0.8f;
      a[0, 1] = 1;
      a[0, 2] = float.NaN;
      return a;
  }

  if(NSNPs<minSNPtot)
  {
      a=new float[1, 3];
    a[0,0] = 0.8f;
    a[0,1] = 2;
    a[0,2] = float.NaN;
    return a;
  }

  // This overwrites the caller's R array in place. NaN stays NaN, so the missing-value filter
  // below is unaffected.
  for(i=0;i<R.Length;i++)
    R[i]=(float)(0.63661977236758138243288680165152*Math.Atan(R[i]));

  ///////////////////////////////////////////////////////////////////////////
  // Turn the genotypes into ones and zeros (ignore no-calls and abnormal AAs)
  ///////////////////////////////////////////////////////////////////////////
  
  float [] gts=new float[position.Length];
  for(i=0;i<position.Length;i++)
  {
        // Homozygous calls give 0 and heterozygous calls give 1. Any other code, including 0,
        // gives NaN.
        if((A[i]==1 && B[i]==1) || (A[i]==2 && B[i]==2))
            gts[i]=0;
        else if((A[i]==1 && B[i]==2) || (A[i]==2 && B[i]==1))
            gts[i]=1;
        else
            gts[i]=float.NaN;
  }

  
  // Get columns of interest for quick reference on all bases
  // Note that gts contains processed information while these are the raw data

  //Sort based on position. Arrays of snp_pos and snp_gts will also be rearranged to hold corresponding elements of gts, GC, Ifreq.
    int count;

    List<int> locationswithdata=new List<int>();

    int[] sortedPositions=new int[NSNPs];
    int[] sortedIndex=new int[NSNPs];
    for(i=0;i<NSNPs;i++)
    {
        sortedPositions[i]=position[i];
        sortedIndex[i]=i;
    }
    // Sorting the indices by position puts snp_pos in ascending order, which the early break in
    // the window scan relies on.
    Array.Sort(sortedPositions, sortedIndex);

    // A SNP is dropped when any of its five measurements is NaN.
    foreach(int idx in sortedIndex)
      if (!float.IsNaN(theta[idx]) && !float.IsNaN(R[idx]) && !float.IsNaN(GCScore[idx]) && !float.IsNaN(cA[idx]) && !float.IsNaN(cR[idx]))
        locationswithdata.Add(idx);

    count=locationswithdata.Count;

  int [] snp_pos=new int[count];
  float [] snp_gts=new float[count];
  float [] snp_gc=new float[count];
    float[]snp_ifreq=new float[count];
    int[] pos_diff;

  int j;
    float f;
  for(j = 0; j < count; j++)
    {
        int s=locationswithdata[j];

        if(j==count - 1)
            Console.Write(" ");
      snp_pos[j] = position[s];//Positions on Chromosome
      snp_gts[j] = gts[s];   //Genotypes

      snp_gc[j] = GCScore[s]; //GC Scores
        // This folds to the minor frequency, and anything below 0.2 counts as missing. For
        // example, 0.7 gives 0.3 and 0.9 gives NaN.
        f=cA[s];
        if(f>0.5) f=1-f;
        if(f<0.2) f=float.NaN;
        snp_ifreq[j]=f;
        // A low GC score turns the genotype into a no-call, which then counts in the no-call share
        // below.
        if(snp_gc[j]<0.25)
            snp_gts[j]=float.NaN;
    }
  
      pos_diff=new int[count-1];
  for(j = 0; j < pos_diff.Length; j++)
    pos_diff[j] = snp_pos[j+1] - snp_pos[j];
    

  Array.Sort(pos_diff);

  // Only the count-100 smallest gaps are used, which drops the 99 largest. With exactly 100 SNPs,
  // ix is 0 and all gaps are used.
  int ix=count-minSNPtot;
    int percent99 = (int)percentile(pos_diff, ix, 99);

  int v_context_window=100000; // length of moving window in base pairs
  int max_allowable_window_snps=20; // limit the # of snps in a moving window
  int snps_per_window = 1;
  // bp_per_window spans about 20 gaps. A 30,000 bp gap gives 33, then about 606,061, then a bp_int
  // of 700,000. A gap of 2 Mb or more rounds window_size1 to 0, and the resulting infinity is
  // clamped to 2 Mb below.
  int window_size1 = (int)Math.Round(((double) 1000000) / ((float) percent99));
  float bp_per_window = (float)(1000000.0*max_allowable_window_snps*snps_per_window/ window_size1); 
  float bp_int      = (float)(v_context_window * Math.Ceiling(bp_per_window / ((double) v_context_window))); // construction interval in base pairs, rounded up to the next 100 kb
  float[] bp_int_limits = new float[2]; // maximal 2Mb/minimal 100 kb construction interval /* construction-interval size limits */
  bp_int_limits[0] = 100000;
  bp_int_limits[1] = 2000000;
  float bpint = bp_int;

  if (bp_int > bp_int_limits[1])
      bpint = bp_int_limits[1];
  else if (bp_int < bp_int_limits[0])
      bpint = bp_int_limits[0];

  // This is half the interval, rounded down to 100 kb. For example, 700,000 gives 300,000, and the
  // 100 kb minimum gives 0.
  float t_ctx_disp=(float)(v_context_window * Math.Floor(bpint / 2.0 / v_context_window)); // displacement along t_ctx in bp

  int pos1=v_context_window*(int)Math.Floor(((float) snp_pos[0])/((float)v_context_window));//start position
  int pos2=v_context_window*(int)Math.Ceiling(((float) snp_pos[count-1])/((float)v_context_window));//end position
  List<float> intervalstart_list=new List<float>();
  
  float start;
  for(start=(pos1+t_ctx_disp);start<=pos2+t_ctx_disp;start=start+bpint)
        intervalstart_list.Add(start);
  
  float[] intervalstart=intervalstart_list.ToArray();
  
  int intervalstart_count=intervalstart.Length;       
  
  // These factors only scale the window width around each centre and never shift it. The three
  // zeros give the nominal width three of the seven votes in the averages.
  float[] swindow = {0, 0, 0, 0.3f, 0.5f, -0.3f, -0.5f}; // sliding window to search for stupid populations. Positive is enter to the right. 
  int no_of_widths=swindow.Length;
  float[] width=new float[no_of_widths];
  float[] hwidths=new float[no_of_widths];

  for(i=0;i<no_of_widths;i++)
        {
            width[i]=bpint*(1+swindow[i]);
            hwidths[i]=width[i]/2;
        }
  
  int min_snps=20; //minimum number of SNPs in a window
  int min_calls=15; //minimum number of genotype calls in a window to compute mosaic
  
  float mosaic_snp_den=0.02f; // mosaic density cut-off /* 1. Mosaic density in a window (ranges): the best range is 2%-4%, but larger may be required for females, e.g., during stimulated cultures. */
  float mosaic_snp_den_limit=0.05f; // mosaic density cut-off after which label as mosaic 
  float[] sparse_het_den_lim=new float[2];
  sparse_het_den_lim[0]=0.03f;
  sparse_het_den_lim[1]=0.1f;
  float het_den_split_lim1=0.42f;
  float het_den_split_lim2=0.44f;
  float gc_drop=0.1f;
    
  // A cell stays NaN where its window misses min_snps or min_calls, and nanmean over the widths
  // skips it.
  float [,]mosaic_rate_slides=createNanArray(no_of_widths,intervalstart_count);
  float [,]het_den_slides=createNanArray(no_of_widths,intervalstart_count);
  float [,]split_rate_slides=createNanArray(no_of_widths,intervalstart_count);
  
  float [,]snp_den_slides=createNanArray(no_of_widths,intervalstart_count);//number of SNPs in windows
  
  int sts;
  for(sts=0;sts<no_of_widths;sts++)
        {
            for(i=0;i<intervalstart_count;i++)
          {
              float currentintervalstart = intervalstart[i]; // center of current window
              float hw0 =(currentintervalstart-hwidths[sts]);    // left window border
              float hw1 =(currentintervalstart+hwidths[sts]);    // right window border
              List<int> currposition=new List<int>();
              int k;
              for(k=0;k<snp_pos.Length;k++){
        if(snp_pos[k]<hw0)
          continue;
        if(snp_pos[k]>hw1)
          break;
        currposition.Add(k);
      }
        
              float[] gtCurrent=new float[currposition.Count];
      float[] ifreqCurrent=new float[currposition.Count];
      
              int hetCount=0;
              int homCount=0;
              int nocallCount=0;
              
      for(j=0;j<currposition.Count;j++)
              {
                  gtCurrent[j]=snp_gts[currposition[j]]; // current window genotypes
                  ifreqCurrent[j] = snp_ifreq[currposition[j]]; // current window ifreq

                  if(gtCurrent[j]==1)
                      ++hetCount;
                  else if(gtCurrent[j]==0)
                      ++homCount;
                  else
                      ++nocallCount;
          }

              int currpositioncnt = hetCount + homCount;    // how many calls in current window
              int ccd=gtCurrent.Length; //length of gtCurrent
              if (!(ccd<min_snps)) //if snps>=min_snps
                  snp_den_slides[sts, i] = ccd;   /* total number of snps in the current window, computed only where snps>=min_snps */

              if (!(currpositioncnt<min_calls))//min_calls is the minimun of calls per mosaic 
                  mosaic_rate_slides[sts,i]=((float) hetCount)/((float)currpositioncnt);

              if (!(ccd<min_snps))
              {
                  // Despite its name, this holds the no-call share of all SNPs in the window. For
                  // example, 3 no-calls out of 30 SNPs gives 0.1.
                  het_den_slides[sts, i] = ((float)nocallCount) / ((float)ccd);
                  // ccd is at least 20 here, so nn_ifreq is 2 or 3. Once that many non-NaN folded
                  // frequencies exist, the split rate is their window mean; otherwise it stays
                  // NaN.
                  int nn_ifreq = (int)Math.Floor(ccd / 10.0); //if number of per window snps/10 <nn : nn is the moving window and x is number of window
                  if (nn_ifreq > 3)
                      nn_ifreq = 3;
                  int sum_Notnans = 0;
                  for (j = 0; j < ifreqCurrent.Length; j++)
                  {
                      if (!float.IsNaN(ifreqCurrent[j]))
                          ++sum_Notnans;
                      if (!(sum_Notnans<nn_ifreq))
                      {
                          split_rate_slides[sts, i]=nanmean(ifreqCurrent);

                          break;
                      }
                  }
              }
          }
        }

    float[] nn_rateMosaicSlides=nanmean(mosaic_rate_slides);//outputs array of mosaic
  float[] nn_rateSplitSlides=nanmean(split_rate_slides);//outputs array of split
  float[] nn_densitySlides=nanmean(het_den_slides);//outputs array of hetero densities
  float[] nn_snpSlides=nanmean(snp_den_slides);
  
  float[] bool_sMosaic=createNanVector(intervalstart_count);
  float[] bool_sSplit=createNanVector(intervalstart_count);
  
  // NaN fails every comparison, so a NaN mean sets only its _nan flag. Later assignments win.
  // Mosaic is 1 for a het rate up to 2% with a no-call share up to 3%. It is 0 for a rate over 5%,
  // a share over 10%, or all means NaN. Otherwise it is NaN.
  for(j=0;j<intervalstart_count;j++)
  {
        f=nn_rateMosaicSlides[j];
        bool bool_mos0 = f<=mosaic_snp_den;
        bool bool_mos01= f>mosaic_snp_den && f<=mosaic_snp_den_limit;
        bool bool_mos1 = f>mosaic_snp_den_limit;
        bool bool_mosnan = float.IsNaN(f);
        
        f=nn_densitySlides[j];
        bool bool_sp0=f<=sparse_het_den_lim[0];
        bool bool_sp01=f>sparse_het_den_lim[0] && f<=sparse_het_den_lim[1];
        bool bool_sp1=f>sparse_het_den_lim[1];
        bool bool_spnan=float.IsNaN(f);
        
        f=nn_rateSplitSlides[j];
        bool bool_sl0=f<=het_den_split_lim1;
        bool bool_sl01=f>het_den_split_lim1 && f<=het_den_split_lim2;
        bool bool_sl1=f>het_den_split_lim2;
        bool bool_slnan=float.IsNaN(f);
        
        
        bool bool_smn=bool_mosnan && bool_spnan && bool_slnan;
    
        if(bool_mos0 && bool_sp0)
            bool_sMosaic[j] = 1;
        
        if(bool_mos1 || bool_sp1 || bool_smn)
            bool_sMosaic[j] = 0;
        
        // Split is 1 for a folded mean up to 0.42 or a no-call share over 10%. It is 0 for a mean
        // over 0.44, when the mosaic-1 test holds, or when all means are NaN.
        if(bool_sl0 || bool_sp1)
            bool_sSplit[j]=1;
             
        if( bool_sl1 || (bool_mos0 && bool_sp0) || bool_smn)
            bool_sSplit[j]=0;

  }

    // For intervals under 1 Mb, a lone mosaic centre between two 0 centres becomes undecided.
    if (bpint < 1000000)
    {
        
        for(i=1;i <= bool_sMosaic.Length -2;i=i+1)
        {
            if (bool_sMosaic[i - 1] == 0 && bool_sMosaic[i] == 1 && bool_sMosaic[i + 1] == 0)
                bool_sMosaic[i] = float.NaN;
        }
    }

  // A lone 0 between split centres becomes undecided, so the fill below joins both runs.
  for(i=2;i<=bool_sSplit.Length-2;++i)
    {
        if (bool_sSplit[i - 1] == 1 && bool_sSplit[i] == 0 && bool_sSplit[i + 1] == 1)//replace with nan if region surrounded by split
            bool_sSplit[i] = float.NaN;
    }
    
    // Before filling, split takes precedence over mosaic.
    for(i=0;i<=bool_sSplit.Length-1;i=i+1)
    {
        if (bool_sSplit[i] == 1 && bool_sMosaic[i] == 1)//if region is both mosaic and split
            bool_sMosaic[i] = 0;//clear mosaic
    }
    
  // Handle "flags"

  float[] flags=new float[bool_sSplit.Length];
    for(i=0;i<bool_sSplit.Length;i++)
    {
        // NaN counts as 0. When exactly one call is 1, an undecided other call becomes 0.
        int flagsum=0;
        if(!float.IsNaN(bool_sMosaic[i]))flagsum+=(int)(bool_sMosaic[i]);
        if(!float.IsNaN(bool_sSplit[i]))flagsum+=(int)(bool_sSplit[i]);
        flags[i]=flagsum<1 ? 1 : 0;
        
        bool bi_l=flagsum==1;
        if(float.IsNaN(bool_sMosaic[i]) && bi_l)
            bool_sMosaic[i]=0;
        if(float.IsNaN(bool_sSplit[i]) && bi_l)
            bool_sSplit[i]=0;

        if(flagsum>1)
        {
            bool_sMosaic[i]=float.NaN;
            bool_sSplit[i]=float.NaN;
        }
    }
    
  float[] fr_bool_sMosaic=ch_nan_fill_2d(bool_sMosaic);
  float[] fr_bool_sSplit=ch_nan_fill_2d(bool_sSplit);
  float[] fr_flags = ch_nan_fill_2d(flags);


    // After filling, mosaic takes precedence over split.
    for(i=0;i<fr_bool_sSplit.Length;i++)
   {		 
      if(fr_bool_sSplit[i]==1 && fr_bool_sMosaic[i]==1)
        fr_bool_sSplit[i]=0;
   }


  ChromoZoneNET.Region[] region_mosaic=ch_region_single(intervalstart,fr_bool_sMosaic, t_ctx_disp, pos1, pos2);
  ChromoZoneNET.Region[] region_split=ch_region_single(intervalstart,fr_bool_sSplit, t_ctx_disp, pos1, pos2);
  ChromoZoneNET.Region[] region_flags=ch_region_single(intervalstart,fr_flags, t_ctx_disp, pos1, pos2);
    
  //set up regions output array
  //first row is the status row, then one row for each region, [start,stop,type]
  //types: 0-> mosaic; 1-> split
  int ctr=region_mosaic.Length+region_split.Length;
    
    float[,] reg;
    reg = new float[ctr + 1, 3];
    
  reg[0, 0] = 0.8f;
  reg[0, 1] = 0;
  reg[0, 2] = float.NaN;

  int _rctr = 1;

    foreach(Region r1 in region_mosaic)
    {
        reg[_rctr,0]=r1.start;
        reg[_rctr,1]=r1.stop;
        reg[_rctr,2] = 0;
        ++_rctr;
    }

    foreach(Region r2 in region_split)
    {
        reg[_rctr,0]= r2.start;
                reg[_rctr,1]= r2.stop;
    reg[_rctr,2] = 1;
        ++_rctr;
    }

    return reg;
  }

  /// <summary>
  /// A run starts at a 1, NaN extends it, and 0 ends it. Bounds widen by w and are clamped to the
  /// chromosome range, and a run still open at the end reaches that range's end. With x = 400,000,
  /// 1,100,000, 1,800,000, y = 0, 1, 0 and w = 300,000, the region is 800,000 to 1,400,000.
  /// </summary>
  private static Region[] ch_region_single(float[] x,float[] y, float v_half_tick_separation,float v_chromosome_start,float v_chromosome_end)
  {
      float w = 1 * v_half_tick_separation;
      float bs = v_chromosome_start;
      float be = v_chromosome_end;
      int N = x.Length;
      float start=0;
      float end=0;
      List<Region> ans = new List<Region>();
      bool inReg = false;
      for(int i=0;i<N;i++)
      {
          if(!inReg && y[i]==1)
          {
              start = x[i];
              inReg = true;
          }
          if(inReg && (y[i]==1 || float.IsNaN(y[i])))
              end=x[i];
          if(inReg && y[i]==0)
          {
              Region r1;
              r1.start=(int)max(bs,start-w);
              r1.stop=(int)min(be,end+w);
              inReg=false;
              ans.Add(r1);
          }
      }
      if(inReg)
      {
          Region r;
          r.start=(int)max(bs,start-w);
          r.stop=(int)min(be,be+w);
          ans.Add(r);
      }
      return ans.ToArray();
  }

private static float min(float v1,float v2)
{
   if(v1<v2)
       return v1;
   else
       return v2;
}

private static float max(float v1, float v2)
{
    if (v1 > v2)
        return v1;
    else
        return v2;
}

private static float[] ch_nan_fill_1d(float[] y)
{
    int N = y.Length;
    float [] ans = new float[N];
    for (int i = 0; i < N; i++)
        ans[i] = y[i];
    bool inReg = false;
    for(int i=0;i<N;i++)
    {
        if (!inReg && y[i]==1)
            inReg = true;
        if (inReg && float.IsNaN(y[i]))
            ans[i] = 1;
        if (inReg && y[i]==0)
            inReg = false;
    }

    return ans;
}

/// <summary>
/// A NaN becomes 1 when its NaN run touches a 1 on either side, and otherwise stays NaN. For
/// example, 1, NaN, NaN, 0 gives 1, 1, 1, 0, while 0, NaN, 0 is kept as it is.
/// </summary>
private static float[] ch_nan_fill_2d(float[] y)
{
    float[] y1 = ch_nan_fill_1d(y);
    float[] y2 = ch_nan_fill_1d(reverse(y));
    float[] y3 = reverse(y2);
    float[] ans = new float[y.Length];
    for(int i=0;i<ans.Length;i++)
    {
        if (y1[i] == 1 || y3[i] == 1)
            ans[i] = 1;
        if (y1[i] == 0 && float.IsNaN(y3[i]))
            ans[i] = 0;
        if (float.IsNaN(y1[i]) && float.IsNaN(y3[i]))
            ans[i] = float.NaN;
    }
    return ans;
}

    private static float[] reverse(float[] vecin)
    {
        int N=vecin.Length;
        float[] ans=new float[N];
        for(int i=0;i<N;i++)
            ans[i]=vecin[N-1-i];
        return ans;
    }

    private static float [,] createNanArray(int d1, int d2)
    {
        float[,] ans = new float[d1, d2];
        for (int i = 0; i < d1; i++)
        {
            for (int j = 0; j < d2; j++)
                ans[i, j] = float.NaN;
        }
        return ans;
    }

private static float[] createNanVector(int dim){
    float[] ans=new float[dim];
    for (int i = 0; i < dim; i++)
        ans[i] = float.NaN;
    return ans;
}

private static float nanmean(float[] vec){
    int nancount = 0;
    double ans = 0;
    for(int i=0;i<vec.Length;i++)
    {
        if(!float.IsNaN(vec[i]))
        {
            ans += vec[i];
            ++nancount;
        }
    }
    if (nancount > 0)
        return (float)(ans / nancount);
    else
        return float.NaN;
}

private static float[] nanmean(float[,]matrix)
{
    int cols = matrix.GetLength(1);
    int rows = matrix.GetLength(0);
    float[] ans = new float[cols];
    for(int i=0;i<cols;i++)
    {
        float[] col=new float[rows];
        for(int j=0;j<rows;j++)
            col[j] = matrix[j, i];
        ans[i]=nanmean(col);
    }
    return ans;
}

    /// <summary>
    /// This takes a percentile over the first N sorted values, where N = 0 means all values. Rank k
    /// sits at 100(k+0.5)/N percent, and the result is clamped to the ends. With N = 200 at the
    /// 99th percentile, it interpolates ranks 197 and 198 at 98.75 and 99.25, giving their
    /// midpoint.
    /// </summary>
    private static float percentile(int[] vals, int N, int percentile)
    {
        if (N == 0)
            N = vals.Length;
        if (N == 0)
            return float.NaN;

        int middle=N*percentile/100;
        float rest=N*percentile/100.0f-middle;
        if(rest<0.5f)
            --middle;
        if (middle < 0)
            return vals[0];
        else if(middle>=N-1)
            return vals[N-1];

      float pct_1=100.0f*(middle+0.5f)/N;
      float pct_2=100.0f*(middle+1+0.5f)/N;
      float val_1=vals[middle];
      float val_2=vals[middle+1];
      float slope=(val_2-val_1)/(pct_2-pct_1);

      return val_1+slope*(percentile-pct_1);
    }

    public struct Region
    {
        public int start;
        public int stop;
    }

    } // END Chromozone
}
