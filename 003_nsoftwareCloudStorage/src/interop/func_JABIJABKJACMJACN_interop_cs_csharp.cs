/*
 * Keeps four string values, each stored through its own XOs field, with a getter and setter per
 * slot; both constructors run Reset first, and Clone copies the values into a new instance.
 */
namespace cs220J 
{ 
   internal sealed class StringQuadruple 
{
      private XOs fourth = new XOs();
      private XOs first = new XOs();
      private XOs second = new XOs();
      private XOs third = new XOs();
   public StringQuadruple() 
   {
      Reset();
   }

   public StringQuadruple(string firstValue, string secondValue, string thirdValue, string fourthValue) 
   {
        // Reset runs before the setters so this constructor starts every slot from the same state
        // as the parameterless one.
        Reset();
      SetFirst(firstValue);
      SetSecond(secondValue);
      SetThird(thirdValue);
      SetFourth(fourthValue);
   }
   
    public void Reset() 
{
      fourth.d();
      first.d();
      this.second.d();
      third.d();
    }
   
   public string GetFourth() 
   {
      return fourth.f();
     }
   
   public void SetFourth(string value) 
   {
      fourth.p(value);
    }
   
   
   public string GetFirst() 
   {
      return first.f();
     }
   
   public void SetFirst(string value) 
   {
      first.p(value);
    }
   
   
   public string GetSecond() 
   {
      return this.second.f();
     }
   
   public void SetSecond(string value) 
   {
      this.second.p(value);
    }
   
   
   public string GetThird() 
   {
      return third.f();
     }
   
   public void SetThird(string value) 
   {
      third.p(value);
    }


    public object Clone()
    {
      // Values pass by position into the four-argument constructor, so the copy gets its own new
      // XOs fields rather than sharing this instance's.
      return new StringQuadruple(GetFirst(), GetSecond(), GetThird(), GetFourth());
    }
   
 }
}
