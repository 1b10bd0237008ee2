namespace RALVAVEX.GRSalas.BC.GEST { class TmpG {} }
namespace RALVAVEX.GRSalas.BC.DAC { class TmpD {} }
