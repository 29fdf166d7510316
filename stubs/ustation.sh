#!/bin/sh
# ustation.sh: a plain stand-in for MicroStation's ustation.exe, which cannot be had here. test.sh
# installs it as ustation.exe beside LORVETEC.dll, and a caller names it with the UstationFile
# parameter. cDgnFileIO runs it on Close as "-wa<MDL program> -i<design file> [-i<parameter>...]";
# like MicroStation running an MDL application, it runs the program (in this stand-in's form, a
# text whose first line names the application) on the design file: it lists the application, the
# design file and the parameters in <design>.lis in the working folder, and ends with 0.
MDL=; DGN=; PARAMS=
for A in "$@"; do
	case "$A" in
		-wa*) MDL="${A#-wa}" ;;
		-i*) if [ -z "$DGN" ]; then DGN="${A#-i}"; else PARAMS="$PARAMS ${A#-i}"; fi ;;
	esac
done
[ -r "$MDL" ] && [ -r "$DGN" ] || { echo "ustation: falta el programa MDL o el fichero de diseño" >&2; exit 1; }
NAME=$(basename "$DGN"); NAME="${NAME%.*}"
printf "%s\n%s\n%s\n" "$(head -n 1 "$MDL")" "$DGN" "${PARAMS# }" >> "$NAME.lis"
