/*
 * Compiles a one-line arithmetic formula into IL and evaluates it through reflection. Parse builds
 * a dynamic type with a private 255-slot double array, a public sample Hashtable, setters for both
 * and a Calculate method. A recursive-descent parser (expression, term, factor) reads the text one
 * character at a time and emits stack code straight into Calculate's body. SetVar and SetSample
 * then fill the generated object's state, and Calculate runs the compiled formula against it.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Reflection.Emit;
using System.Threading;


namespace Talnetec.Glue {
	
	/// <summary>
	/// Holds the parse state and the generated type of the last Parse call only; each Parse call
	/// replaces both.
	/// </summary>
	public class Parser
	{
		public static Hashtable EventChannels = new Hashtable();
		
		char[] toParse;
		
		/// <summary>
		/// One-character lookahead that every rule tests; readChar sets it to '\0' past the end, so
		/// '\0' marks end of input.
		/// </summary>
		char look;
		int stringIndex;
		
		/// <summary>
		/// Instance of the generated type. SetVar, SetSample and Calculate reach it by reflection,
		/// so Parse must run before them or parseType is null.
		/// </summary>
		object			parse;
		Type			parseType;		
		ILGenerator		myIL;		
		
		ILGenerator conIL,		il_setVar,		il_setSample;
		
		FieldBuilder	field_vars,			field_sample;
		
		MethodBuilder	met_setVar, met_setSample;
		
		public Parser ()
		{			
		}		
		
		public Parser (string value) : this() {
			Parse (value);
		}
		
		static private bool isMulop(char v){ return v == '*' || v == '/' || v == '%'; }
		static private bool isAddop(char v){ return v == '-' || v == '+'; }		

		/// <summary>
		/// Each operator helper consumes its symbol, emits the right operand and then the opcode,
		/// so both operands are already on the IL stack when the opcode replaces them; for "6*2",
		/// 6.0 and 2.0 are pushed before Mul.
		/// </summary>
		private void mul(){
			match('*');
			factor();
			myIL.Emit( OpCodes.Mul );
		}
		private void mod(){
			match('%');
			factor();
			myIL.Emit( OpCodes.Rem );
		}
		/// <summary>
		/// Div on two doubles follows IEEE rules, so 1/0 gives infinity instead of throwing.
		/// </summary>
		private void div(){
			match('/');			
			factor();
			myIL.Emit( OpCodes.Div );
		}
		/// <summary>
		/// The right operand is a whole term, so in "1+2*3" the Mul is emitted before the Add.
		/// </summary>
		private void add(){
			match('+');
			term();
			myIL.Emit( OpCodes.Add );
			
		}
		private void sub(){
			match('-');
			term();
			myIL.Emit( OpCodes.Sub );
		}
		
		/// <summary>
		/// Throws a plain Exception naming the expected character; otherwise advances look.
		/// </summary>
		private bool match(char a){
			if(look != a) {				
				throw new Exception("parse error : " + a + " expected");
			}			
			readChar();			
			return true;
		}
		
		/// <summary>
		/// Writes into the generated object's 255-element array; t, x, y and z read slots 0 to 3,
		/// and an index outside 0 to 254 makes the stelem throw IndexOutOfRangeException.
		/// </summary>
		public void SetVar(int index,double a){ 
			parseType.InvokeMember("setVar",BindingFlags.InvokeMethod,null,parse,new object[]{index,a});
		}
		
		/// <summary>
		/// The table is stored as given; an i(N) term looks up the boxed int N and unboxes the
		/// value as a double, so keys must be ints and values boxed doubles.
		/// </summary>
		public void SetSample(Hashtable a){
			parseType.InvokeMember("setSample",BindingFlags.InvokeMethod,null,parse,new object[]{a});
		}
		
		/// <summary>
		/// A minus is taken only directly before a literal, so "2--3" is 2 minus -3, giving 5.
		/// Digits and dots are collected and parsed with the invariant culture. If no digit
		/// follows, as in "-x", the empty string makes double.Parse throw a FormatException.
		/// </summary>
		private void readNumber(){
			string s = "";
			double sign = 1.0;
			if(look == '-') {
				sign = -1.0;
				readChar();
			}
			while(char.IsNumber(look) || look == '.' && (look != default(char))){
				s = s + look;
				readChar();
			}
			
			myIL.Emit(OpCodes.Ldc_R8,sign * double.Parse(s, System.Globalization.CultureInfo.InvariantCulture));
		}
		
		/// <summary>
		/// Takes no sign, and int.Parse throws if the collected text holds a dot.
		/// </summary>
		private void readNumberInt32(){
			string s = "";
			while(char.IsNumber(look) || look == '.' && (look != default(char))){
				s = s + look;
				readChar();
			}
			myIL.Emit(OpCodes.Ldc_I4,int.Parse(s));
		}
		
		
		/// <summary>
		/// Accepts (expr), s(expr) for sine, c(expr) for cosine, i(N) for a sample lookup, the
		/// single letters t, x, y, z, or a number. Function names are one letter, so "sin(" fails
		/// at match('(').
		/// </summary>
		private void factor(){
			if(look == '('){
				match('(');
				expression();
				match(')');
			} else if(look == 's'){
				match('s'); match('(');
				expression();				
				myIL.EmitCall(OpCodes.Call,typeof(Math).GetMethod("Sin"),null);
				match(')');
			} else if(look == 'i') {
				match('i'); match('(');
				
				// Pushes this.sample, then the boxed key N; get_Item returns an object that is
				// unboxed to a double. A null sample, since the constructor leaves it unset,
				// throws when Calculate runs.
				myIL.Emit(OpCodes.Ldarg_0);
				myIL.Emit(OpCodes.Ldfld,field_sample);
				readNumberInt32();
				myIL.Emit(OpCodes.Box,typeof(int));
				myIL.EmitCall(OpCodes.Callvirt,typeof(Hashtable).GetMethod("get_Item"),null);
				myIL.Emit(OpCodes.Unbox,typeof(double));
				myIL.Emit(OpCodes.Ldind_R8);
				
				match(')');
			} else if(look == 'x' || look == 'y' || look =='z' || look == 't') {
				// Pushes this.variables and the slot index, then Ldelem_R8 loads that double.
				myIL.Emit(OpCodes.Ldarg_0);
				myIL.Emit(OpCodes.Ldfld,field_vars);
				switch(look){
					case 't':
						myIL.Emit(OpCodes.Ldc_I4,0);
						break;
					case 'x':
						myIL.Emit(OpCodes.Ldc_I4,1);
						break;
					case 'y':
						myIL.Emit(OpCodes.Ldc_I4,2);
						break;
					case 'z':
						myIL.Emit(OpCodes.Ldc_I4,3);
						break;
				}
				myIL.Emit(OpCodes.Ldelem_R8);
			    // Always succeeds here and only advances past the variable letter.
			    match(look);			    
			}else if(look == 'c') {
				match('c'); match('(');
				expression();				
				myIL.EmitCall(OpCodes.Call,typeof(Math).GetMethod("Cos"),null);
				match(')');
			} else if(look == '\0'){
				return;
			} else {
				readNumber();
			}
		}
		
		
		/// <summary>
		/// The loop makes operators left-associative: "8/2/2" is emitted as (8/2)/2, giving 2.
		/// </summary>
		private void term(){
			
			factor();
			
			while(isMulop(look)){								
				if(look == '*'){					
					mul();
				}else if(look == '/'){
					div();
				}else if(look == '%'){
					mod();
				}				
			}
		}
		
		private void expression(){			
			term();
			
			while(isAddop(look)){
				if(look == '+'){					
					add();
				}else if(look == '-'){
					sub();					
				}
			}
		}
		
		/// <summary>
		/// Advances stringIndex and returns the new lookahead.
		/// </summary>
		private char readChar(){
			if(stringIndex < toParse.Length){				
				look = toParse[stringIndex++];
			}else {
				look = '\0';
			}									
			return look;
		}
		
		/// <summary>
		/// Emits into myIL, which Parse sets beforehand. Parsing stops at the first character no
		/// rule consumes, and nothing checks that the whole string was read.
		/// </summary>
		public void ParseString(string stringToParse){
			toParse     = stringToParse.ToCharArray();
			stringIndex = 0;
			readChar();
			expression();
		}
					
		/// <summary>
		/// Each call defines a new dynamic run-only assembly in the current AppDomain.
		/// </summary>
		public void Parse(string function){			
			AppDomain myDomain = Thread.GetDomain();
			AssemblyName myAsmName = new AssemblyName();
			myAsmName.Name = "DynamicParserAssembly";
			
			AssemblyBuilder myAsmBuilder = myDomain.DefineDynamicAssembly(myAsmName, AssemblyBuilderAccess.Run);
			ModuleBuilder myModBuilder = myAsmBuilder. DefineDynamicModule("DynamicParserAssembly");
			
			TypeBuilder  myTypeBld = myModBuilder.DefineType("DynamicParserAssembly",TypeAttributes.Public);
						
			field_vars		= myTypeBld.DefineField("variables",typeof(double[]),FieldAttributes.Private);
			field_sample    = myTypeBld.DefineField("sample",typeof(Hashtable),FieldAttributes.Public);
			
			//----------- constructor			
			ConstructorBuilder con = myTypeBld.DefineConstructor(MethodAttributes.Public, CallingConventions.Standard, null );
			conIL = con.GetILGenerator();
			conIL.Emit(OpCodes.Ldarg_0);
			// The constructor allocates the 255-slot variable array; sample is left null.
			conIL.Emit(OpCodes.Ldc_I4,255);			
			conIL.Emit(OpCodes.Newarr,typeof(double));			
			conIL.Emit(OpCodes.Stfld,field_vars);			
			conIL.Emit(OpCodes.Ret);
			
			//----------------- setVar			
			met_setVar = myTypeBld.DefineMethod("setVar",MethodAttributes.Public,typeof(void),new Type[] { typeof(int), typeof(double) });
			il_setVar	 = met_setVar.GetILGenerator();
			il_setVar.Emit(OpCodes.Ldarg_0);
			il_setVar.Emit(OpCodes.Ldfld,field_vars);
			// setVar body: variables[arg1] = arg2.
			il_setVar.Emit(OpCodes.Ldarg_1);
			il_setVar.Emit(OpCodes.Ldarg_2);
			il_setVar.Emit(OpCodes.Stelem_R8);
			il_setVar.Emit(OpCodes.Ret);
			
			//------------------ setSample
			met_setSample = myTypeBld.DefineMethod("setSample",MethodAttributes.Public,typeof(void),new Type[] { typeof(Hashtable) });
			il_setSample = met_setSample.GetILGenerator();
			il_setSample.Emit(OpCodes.Ldarg_0);
			il_setSample.Emit(OpCodes.Ldarg_1);
			il_setSample.Emit(OpCodes.Stfld,field_sample);
			il_setSample.Emit(OpCodes.Ret);
			
			//------------------ method
			MethodBuilder myMthBuilder = myTypeBld.DefineMethod("Calculate",MethodAttributes.Public,typeof(double),null);
			
			// Order matters: myIL must point at Calculate before ParseString emits, Ret follows
			// the expression, and CreateType seals the type, so no IL can be added after it.
			myIL = myMthBuilder.GetILGenerator();				
			ParseString(function);
			myIL.Emit(OpCodes.Ret);
			
			parseType = myTypeBld.CreateType();			
			parse     = Activator.CreateInstance(parseType,new object[] { });			
		}
		
		/// <summary>
		/// Calls the generated Calculate by reflection and unboxes its double.
		/// </summary>
		public double Calculate(){			
			return (double)parseType.InvokeMember("Calculate", BindingFlags.InvokeMethod, null,parse,null);
		}
	}
}
