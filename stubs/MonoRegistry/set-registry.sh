#!/bin/sh
# Stand-in for a Windows machine with DalveDex and Outlook installed: writes the registry values the
# launcher (DalveDex.Launcher) reads into Mono's file-backed registry. Mono keeps HKLM and HKCR under
# $MONO_REGISTRY_PATH (read when a program first touches the registry), one folder per key in lower
# case, its values in values.xml. Run the launcher with the same MONO_REGISTRY_PATH.
# Usage: MONO_REGISTRY_PATH=DIR set-registry.sh INSTALL_DIR [OUTLOOK_VERSION [BITNESS]]
# e.g. set-registry.sh /opt/DalveDex 16 x64; an empty argument leaves its value out.
set -e
: "${MONO_REGISTRY_PATH:?set MONO_REGISTRY_PATH}"
value() {
  mkdir -p "$MONO_REGISTRY_PATH/$1"
  printf '<values>\n<value name="%s"\ntype="string">%s</value>\n</values>\n' "$2" "$3" > "$MONO_REGISTRY_PATH/$1/values.xml"
}
[ -z "$1" ] || value LocalMachine/software/brirenix/dalvedex "" "$1"
[ -z "$2" ] || value ClassesRoot/outlook.application/curver "" "Outlook.Application.$2"
[ -z "$3" ] || value "LocalMachine/software/microsoft/office/$2.0/outlook" Bitness "$3"
